/*
 * Backs the account page: when it appears, it fills in the phone, the display name and the
 * initials from the current account's subscription. It also lets the user switch the UI language,
 * unsubscribe, log out or go home. All services come from the ApplicationService passed to the
 * constructor, which also holds navigation history and the shared home view, so changing language,
 * unsubscribing and logging out all tear down its shared views before moving on. Language is kept
 * as a display label and mapped to and from culture codes by two separate switches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Mobile.Extension;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Core.Model.Persistance;

namespace AlveNia.Mobile.ViewModel
{
    public partial class AccountViewModel : PageViewModel
    {
        private readonly ISubscriptionService _subscriptionService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IShellService _shellService;
        private readonly IStateService _stateService;

        public static string ViewName { get; set; }


        [ObservableProperty]
        public string userName;

        [ObservableProperty]
        public string phone;

        [ObservableProperty]
        public string userAbrivation;

        [ObservableProperty]
        public string _language = string.Empty;

        /// <summary>
        /// Read once, when the view model is created.
        /// </summary>
        [ObservableProperty]
        public string version = Microsoft.Maui.ApplicationModel.AppInfo.Version.ToString();

        public AccountViewModel(ApplicationService appViewModel) : base(appViewModel)
        {
            _subscriptionService = appViewModel.SubscriptionService;
            _authenticationService = appViewModel.AuthenticationService;
            _shellService = appViewModel.ShellService;
            _stateService = appViewModel.StateService;
        }

        /// <summary>
        /// The language label is set synchronously before the subscription lookup is awaited.
        /// </summary>
        internal virtual async Task OnAppearingAsync()
        {
            InitializeSystemLanguage();
            // Drops the first five characters of AccountId, so an id shorter than five characters
            // makes Remove throw ArgumentOutOfRangeException.
            Phone = AppViewModel.AccountId.Remove(0, 5);
            // The subscription is looked up by the full AccountId, not the trimmed phone; a null
            // result would throw when GetNameAbbriviation reads UserName.
            GetNameAbbriviation(await _subscriptionService.GetSubscriptionByPhoneNumber(AppViewModel.AccountId));
        }

        private void InitializeSystemLanguage()
        {
            // Any culture other than the two mapped non-English ones shows English, and that
            // includes en-GB.
            switch (AppResources.Culture.Name)
            {
                case "en-US":
                    Language = "English";
                    break;
                case "ar-SA":
                    Language = "العربية";
                    break;
                case "fr-FR":
                    Language = "Français";
                    break;
                default:
                    Language = "English";
                    break;
            }
        }

        /// <summary>
        /// Builds UserAbrivation from the upper-cased first letters of the first one or two
        /// space-separated words. With one word, UserName is that word. With more, each loop pass
        /// overwrites UserName, so only the last pass counts and the result is the first word, a
        /// newline and the last word. Example: "ann marie lee" gives "AM" and "ann", newline,
        /// "lee".
        /// </summary>
        private void GetNameAbbriviation(Subscription subscription)
        {
            string[] words = subscription.UserName.Split(" ");
            if (words.Length == 1)
            {
                UserName = words[0];
                // FirstOrDefault yields the '\0' char for an empty word, such as from an empty
                // name or doubled spaces, instead of throwing.
                char first = words[0].ToUpper().FirstOrDefault();
                UserAbrivation = first.ToString();
            }
            else
            {
                char first = words[0].ToUpper().FirstOrDefault();
                char second = words[1].ToUpper().FirstOrDefault();
                UserAbrivation = $"{first}{second}";

                for (int i = 1; i < words.Length; i++)
                {
                    if (i != words.Length - 1)
                    {
                        UserName = $"{words[0]}{Environment.NewLine}{words[i]}{Environment.NewLine}";
                    }
                    else
                    {
                        UserName = $"{words[0]}{Environment.NewLine}{words[i]}";
                    }
                }
            }

        }

        /// <summary>
        /// Being async void, callers cannot await it or catch what it throws after the first await.
        /// The label is mapped back to a culture, and English becomes en-GB.
        /// </summary>
        public async void SelectLanguage()
        {
            CultureInfo culture = null;
            switch (Language)
            {
                case "العربية":
                    culture = new CultureInfo("ar-SA");
                    break;

                case "English":
                    culture = new CultureInfo("en-GB");
                    break;

                case "Français":
                    culture = new CultureInfo("fr-FR");
                    break;

                default:
                    culture = new CultureInfo("en-GB");
                    break;
            }

            // Compares culture names, so with the resource culture at en-US, picking English gives
            // en-GB and still runs the full switch.
            if (culture.Name == AppResources.Culture.Name)
            {
                return;
            }
            else
            {
                // The thread cultures, the resource culture, the saved choice and the layout
                // direction are all updated before any view is rebuilt. Only ar-SA gives
                // right-to-left.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                AppResources.Culture = culture;

                _stateService.SaveSelectedLanguage(culture.ToString());
                ChangeDirection.Instance.FlowDirection = culture.ToString() == "ar-SA" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

                IPopupView waitingOverlay = _shellService.ShowWaitingOverlay();
                try
                {
                    // Shared views are torn down and the home projects reloaded before returning
                    // home. The finally closes the overlay even if the refresh or the navigation
                    // throws.
                    AppViewModel.DestroySharedViewsBindings();
                    await AppViewModel.HomeView.RefreshProjectsAsync();

                    await GoBack();
                }
                finally
                {
                    waitingOverlay.Close();
                }
            }
        }


        /// <summary>
        /// Goes ahead only when the popup returns exactly "yes". A false result from
        /// UnsubscribeUser does nothing more. On success the stored file is deleted (File.Delete
        /// does not throw when the file is absent) and state is reset. Navigation then goes
        /// straight through the shell, so CurrentView and PreviousView stay null.
        /// </summary>
        [RelayCommand]
        public async Task Unsubscribe()
        {
            string sMessage = AppResources.Popup_Unsubscribe_Message;
            string res = await _shellService.ShowConfirmationPopup(sMessage);
            if (res == "yes")
            {
                try
                {
                    if (await _subscriptionService.UnsubscribeUser(AppViewModel.AccountId))
                    {
                        string jsonFilePath = Path.Combine(FileSystem.Current.AppDataDirectory, "Subscription.json");
                        File.Delete(jsonFilePath);

                        AppViewModel.Reset();

                        await _shellService.GoToAsync("ConnectionPage");
                    }
                }
                catch (Exception error)
                {
                    // Errors are told apart only by the exception message; any other message,
                    // including ones from File.Delete or navigation, shows the generic
                    // external-error alert.
                    switch (error.Message)
                    {
                        case "Subscription_NotFound":
                            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_No_Subscription, AppResources.Alert_Button_OK);
                            break;

                        case "Unsubscription_Failed":
                            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_Unsubscription_Failed, AppResources.Alert_Button_OK);
                            break;

                        default:
                            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                            break;
                    }

                }

            }
        }

        /// <summary>
        /// Only a true result from Logout clears anything. The current home projects are cleared
        /// before Reset discards the shared views. OpenViewAsync then records the connection page
        /// as CurrentView in the just-cleared history.
        /// </summary>
        [RelayCommand]
        public async Task Logout()
        {
            if (await _authenticationService.Logout())
            {
                string jsonFilePath = Path.Combine(FileSystem.Current.AppDataDirectory, "Subscription.json");
                File.Delete(jsonFilePath);

                IPopupView waitingOverlay = _shellService.ShowWaitingOverlay();

                try
                {
                    AppViewModel.HomeView.Projects.Clear();
                    AppViewModel.Reset();
                    await AppViewModel.OpenViewAsync(ConnectionPageViewModel.ViewName);
                }
                finally
                {
                    waitingOverlay.Close();
                }
            }
        }

        /// <summary>
        /// Always opens the home view, never PreviousView, and records the move in the history.
        /// </summary>
        [RelayCommand]
        public async Task GoBack()
        {
            await AppViewModel.OpenViewAsync(HomePageViewModel.ViewName);
        }
    }

}
