/*
 * Drives PIN confirmation of a subscription whose id arrives as the Shell query parameter
 * "SubscriptionId". RegisterCompleted first fetches the subscription, then sends the id and PIN
 * for validation and branches on the returned string code. On "OK" it marks the subscription
 * confirmed and active, saves it locally, logs in with its phone number and the same PIN,
 * registers the device for notifications and navigates to the invitation step. The bound flags
 * IsBusy, IsValidationBtnEnabled and ValidationBtnLabel enter a loading state at the start, and
 * each failure branch puts them back so the user can retry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel
{
    [QueryProperty("SubscriptionId", "SubscriptionId")]
    public partial class ValidationPageViewModel : ObservableObject
    {
        private readonly IShellService _shellService;
        private readonly ISubscriptionService _subscriptionService;
        private readonly IAuthenticationService _authenticationService;
        private readonly INotificationService _notificationService;


        /// <summary>
        /// Backs the generated Pin property; the same value is sent for challenge validation and
        /// then used as the login password in the "OK" branch.
        /// </summary>
        [ObservableProperty]
        string _pin;

        /// <summary>
        /// Backs the generated IsBusy property, which stays true while RegisterCompleted runs.
        /// </summary>
        [ObservableProperty]
        public bool isBusy = false;

        /// <summary>
        /// Set to false while a validation runs; every failure branch sets it back to true.
        /// </summary>
        [ObservableProperty]
        public bool isValidationBtnEnabled = true;

        /// <summary>
        /// Switched to the loading text during a run and back to this text on failures; the
        /// successful login path leaves the loading text in place.
        /// </summary>
        [ObservableProperty]
        public string validationBtnLabel = AppResources.Validation_Text_Button;


        /// <summary>
        /// Filled through the QueryProperty attribute above and then used both to fetch the
        /// subscription and in the validation request.
        /// </summary>
        [ObservableProperty]
        string _subscriptionId;

        public static string ViewName { get; set; }



        /// <summary>
        /// Starts grey and turns red on a missing subscription or a wrong PIN; nothing in this
        /// class sets it back to grey.
        /// </summary>
        [ObservableProperty]
        [Obsolete]
        Microsoft.Maui.Graphics.Color _pinBorderColor = Microsoft.Maui.Graphics.Color.FromHex("#6E6E6E");


        /// <summary>
        /// Empty until a wrong PIN or a failed login sets the localized hint.
        /// </summary>
        [ObservableProperty]
        string wrongPinMsg = "";



        public ValidationPageViewModel(IShellService shellService, ISubscriptionService subscriptionService, IAuthenticationService authenticationService, INotificationService notificationService)
        {
            _shellService = shellService;
            _subscriptionService = subscriptionService;
            _authenticationService = authenticationService;
            _notificationService = notificationService;
        }


        /// <summary>
        /// Each outcome ends in exactly one of these: an alert, an inline wrong-PIN hint,
        /// navigation forward, or a return to ValidationPage.
        /// </summary>
        [RelayCommand]
        public async Task RegisterCompleted()
        {
            IsBusy = true;

            ValidationBtnLabel = AppResources.Validation_Text_Button_Loading;
            IsValidationBtnEnabled = false;

            // Declared outside the try so that the "OK" branch can update the fetched object after
            // validation.
            Subscription subscription = null;

            try
            {
                subscription = await _subscriptionService.GetSubscription(SubscriptionId);

            }
            catch (Exception e)
            {
                // Only an exception whose message is exactly "NotFound" counts as a missing
                // subscription; any other exception gets the generic external-error alert.
                if (e.Message == "NotFound")
                {
                    await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_No_Subscription, AppResources.Alert_Button_OK);
                    PinBorderColor = Microsoft.Maui.Graphics.Colors.Red;
                    IsBusy = false;
                    ValidationBtnLabel = AppResources.Validation_Text_Button;
                    IsValidationBtnEnabled = true;
                    return;
                }
                else
                {
                    await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                    IsBusy = false;
                    ValidationBtnLabel = AppResources.Validation_Text_Button;
                    IsValidationBtnEnabled = true;
                    return;
                }
            }



            var request = new ValidationRequest
            {
                SubscriptionId = SubscriptionId,
                Pin = Pin
            };

            // The result is a string code matched exactly and case-sensitively below; a null or
            // unknown code falls through to default.
            var result = await _subscriptionService.ValidateSubscriptionChallenge(request);


            switch (result)
            {
                case "Subscription_NotFound":
                    await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_No_Subscription, AppResources.Alert_Button_OK);
                    IsBusy = false;
                    ValidationBtnLabel = AppResources.Validation_Text_Button;
                    IsValidationBtnEnabled = true;
                    break;

                // A wrong PIN shows an inline hint and a red border rather than an alert, so the
                // user can correct the entry and run again.
                case "Wrong_Pin":
                    PinBorderColor = Microsoft.Maui.Graphics.Colors.Red;
                    WrongPinMsg = AppResources.Hint_Wrong_PIN;
                    IsBusy = false;
                    ValidationBtnLabel = AppResources.Validation_Text_Button;
                    IsValidationBtnEnabled = true;
                    break;

                case "InternalServerError":
                    await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                    IsBusy = false;
                    ValidationBtnLabel = AppResources.Validation_Text_Button;
                    IsValidationBtnEnabled = true;
                    break;

                case "OK":

                    subscription.IsConfirmed = true;
                    subscription.IsActive = true;

                    // Builds the file path inside the app's private data directory.
                    string path = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "Subscription.json");

                    // The local copy is updated before login is tried, so a later login failure
                    // does not roll back the confirmed and active flags.
                    _subscriptionService.UpdateSubscriptionLocalData(subscription, path);

                    try
                    {
                        // Logs in with the subscription's phone number and the PIN that was just
                        // validated.
                        if (await _authenticationService.LoginAsync(subscription.PhoneNumber, Pin))
                        {

                            // CurrentUserId is read only after LoginAsync has returned true.
                            _notificationService.RegisterUserDevice(_authenticationService.CurrentUserId);


                            // The invitation step receives the phone number under the key
                            // "AccountId", escaped: Shell URL-decodes string query properties,
                            // which would turn a leading '+' into a space.
                            var navdict = new Dictionary<string, object>
                                {
                                    { "AccountId", Uri.EscapeDataString(subscription.PhoneNumber) }
                                };

                            await _shellService.GoToAsync("CreateProjectInvite", navdict);
                            IsBusy = false;
                            IsValidationBtnEnabled = true;

                        }
                        else
                        {
                            PinBorderColor = Microsoft.Maui.Graphics.Colors.Red;
                            WrongPinMsg = AppResources.Hint_Wrong_PIN;
                            IsBusy = false;
                            ValidationBtnLabel = AppResources.Validation_Text_Button;
                            IsValidationBtnEnabled = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from login, device registration or navigation lands here;
                        // after the alert the page reopens with the same SubscriptionId.
                        Console.WriteLine(e.Message);
                        await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                        IsBusy = false;
                        ValidationBtnLabel = AppResources.Validation_Text_Button;
                        IsValidationBtnEnabled = true;

                        var navdict = new Dictionary<string, object>
                            {
                                { "SubscriptionId", SubscriptionId }
                            };
                        await _shellService.GoToAsync("ValidationPage", navdict);

                    }

                    break;

                default:
                    await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                    IsBusy = false;
                    ValidationBtnLabel = AppResources.Validation_Text_Button;
                    IsValidationBtnEnabled = true;
                    break;
            }


        }

        /// <summary>
        /// Navigates back by the relative route "RegisterPage".
        /// </summary>
        [RelayCommand]
        public async Task GoBack()
        {
            await _shellService.GoToAsync("RegisterPage");
        }


    }
}
