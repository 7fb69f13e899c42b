/*
 * Drives the language page. On appearing it applies the saved language to resources and text
 * direction, highlights that language's button, then tries to restore a saved login and skip ahead
 * to HomePage. GoToWelcomePage maps the tapped language name to a culture, stores the culture's
 * name for GetLanguage to read on later visits, applies it and opens WelcomePage. Language state
 * lives in the shared AppResources.Culture and ChangeDirection.Instance, so these changes reach
 * every page, not only this one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Mobile.Extension;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Graphics;
using AlveNia.Core.Model.Persistance;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.Views;

namespace AlveNia.Mobile.ViewModel
{
    public partial class LanguagePageViewModel : PageViewModel
    {
        private readonly IShellService _shellService;
        private readonly ISubscriptionService _subscriptionService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IStateService _stateService;
        private readonly INotificationService _notificationService;
        public static string ViewName { get; set; }

        [ObservableProperty]
        public Subscription subscription;

        /// <summary>
        /// All three buttons start in the same color. GetLanguage gives the highlight color only to
        /// the saved language's button, and GoToWelcomePage does not change any of them.
        /// </summary>
        [ObservableProperty]
        public Color arabicButtonBarckgroundColor = Color.FromArgb("#F3EFE0");

        [ObservableProperty]
        public Color englishButtonBarckgroundColor = Color.FromArgb("#F3EFE0");

        [ObservableProperty]
        public Color frenchButtonBarckgroundColor = Color.FromArgb("#F3EFE0");

        public LanguagePageViewModel(ApplicationService appViewModel, CancellationTokenSource cancellationTokenSource) : base(appViewModel)
        {
            _shellService = appViewModel.ShellService;
            _stateService = appViewModel.StateService;
            _notificationService = appViewModel.NotificationService;
            _subscriptionService = appViewModel.SubscriptionService;
            _authenticationService = appViewModel.AuthenticationService;

            // Default until OnAppearing runs GetLanguage, which overwrites it with the saved
            // language.
            AppResources.Culture = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// The language is applied before any navigation, so HomePage is opened with the restored
        /// culture and direction already set.
        /// </summary>
        internal virtual async void OnAppearing()
        {
            GetLanguage();
            await TryToNavigateToHome();
        }

        private async Task TryToNavigateToHome()
        {
            // Subscription is read before and after the token restore, and the account id comes
            // from the second read.
            Subscription = _stateService.GetSubscription();
            var authenticated = await _authenticationService.TryRestoreTokenAsync();
            if (authenticated)
            {
                Subscription = _stateService.GetSubscription();
                // The subscription's phone number serves as the account id. With no subscription
                // or an empty number the page stays here, waiting for a language choice.
                var accountId = Subscription?.PhoneNumber;
                if(string.IsNullOrEmpty(accountId)) 
                { 
                    return;
                }
                AppViewModel.AccountId = accountId;
                await _shellService.GoToAsync(nameof(HomePage));
            }
        }

        private void GetLanguage()
        {
            // The saved value is a culture name such as "fr-FR", and only the part before the
            // first '-' is used. So "fr-FR" gives "fr", culture fr-FR and the French highlight.
            string selectedLanguage = _stateService.GetSelectedLanguage();
            string[] parts = selectedLanguage.Split('-');

            switch (parts.First())
            {
                case "en":
                    AppResources.Culture = new CultureInfo("en-GB");
                    ChangeDirection.Instance.FlowDirection = FlowDirection.LeftToRight;
                    EnglishButtonBarckgroundColor = Color.FromArgb("#C7DB9C");
                    break;
                case "fr":
                    AppResources.Culture = new CultureInfo("fr-FR");
                    ChangeDirection.Instance.FlowDirection = FlowDirection.LeftToRight;
                    FrenchButtonBarckgroundColor = Color.FromArgb("#C7DB9C");
                    break;
                case "ar":
                    AppResources.Culture = new CultureInfo("ar-SA");
                    ChangeDirection.Instance.FlowDirection = FlowDirection.RightToLeft;
                    ArabicButtonBarckgroundColor = Color.FromArgb("#C7DB9C");
                    break;
                // Any other value falls back to en-GB and left-to-right, with no button
                // highlighted.
                default:
                    AppResources.Culture = new CultureInfo("en-GB");
                    ChangeDirection.Instance.FlowDirection = FlowDirection.LeftToRight;
                    break;
            }
        }

        [RelayCommand]
        public async Task GoToWelcomePage(string selectedLanguage)
        {
            Console.WriteLine("CurrentCulture is {0}.", CultureInfo.CurrentCulture.Name);

            CultureInfo culture;

            // Matches the display names "Arabic", "English" and "French"; anything else falls back
            // to English.
            switch (selectedLanguage)
            {
                case "Arabic":
                    culture = new CultureInfo("ar-SA"); // or "ar-EG" for Egypt, etc.
                    ChangeDirection.Instance.FlowDirection = FlowDirection.RightToLeft;
                    break;
                case "English":
                    culture = new CultureInfo("en-GB"); // or "en-US" for the United States, etc..
                    ChangeDirection.Instance.FlowDirection = FlowDirection.LeftToRight;
                    break;
                case "French":
                    culture = new CultureInfo("fr-FR"); // or "fr-CA" for Canada, etc.
                    ChangeDirection.Instance.FlowDirection = FlowDirection.LeftToRight;
                    break;
                default:
                    culture = new CultureInfo("en-GB"); // Default to English
                    ChangeDirection.Instance.FlowDirection = FlowDirection.LeftToRight;
                    break;
            }

            // Stores the culture name, e.g. "ar-SA", which GetLanguage later splits to "ar". Only
            // AppResources.Culture changes here, not the CultureInfo.CurrentCulture logged above.
            _stateService.SaveSelectedLanguage(culture.ToString());

            AppResources.Culture = culture;

            await _shellService.GoToAsync("WelcomePage");
        }
    }
}
