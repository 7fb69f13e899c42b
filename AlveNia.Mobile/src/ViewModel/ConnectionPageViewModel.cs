/*
 * Drives the sign-in page. GoToHome looks up the subscription for the trimmed phone number and
 * then logs in with the PIN. On success it saves the subscription locally, registers the user for
 * notifications, sets the account id and opens the home page. Wrong input turns the entry borders
 * red, and they go back to light gray as soon as that entry is edited. During sign-in the button
 * is disabled and relabelled. ForgotPin confirms with the user and requests a PIN reset for the
 * entered phone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// Sign-in with the phone number and PIN of a confirmed subscription.
/// </summary>
public partial class ConnectionPageViewModel : PageViewModel
{
    private readonly IShellService _shellService;
    private readonly ISubscriptionService _subscriptionService;
    private readonly IAuthenticationService _authenticationService;
    private readonly INotificationService _notificationService;

    [ObservableProperty] private Color _phoneEntryBorder = Colors.LightGray;
    [ObservableProperty] private string _phoneNumber = string.Empty;
    [ObservableProperty] private Color _pinEntryBorderColor = Colors.LightGray;
    [ObservableProperty] private string _pin = string.Empty;
    [ObservableProperty] private bool _isConnectionBtnEnabled = true;
    [ObservableProperty] private string _connectionBtnLabel = AppResources.Login_text_button;

    public static string ViewName { get; set; } = null!;

    public ConnectionPageViewModel(ApplicationService appViewModel) : base(appViewModel)
    {
        _shellService = appViewModel.ShellService;
        _subscriptionService = appViewModel.SubscriptionService;
        _authenticationService = appViewModel.AuthenticationService;
        _notificationService = appViewModel.NotificationService;
    }

    partial void OnPhoneNumberChanged(string value) => PhoneEntryBorder = Colors.LightGray;

    partial void OnPinChanged(string value) => PinEntryBorderColor = Colors.LightGray;

    [RelayCommand]
    private async Task GoBack()
    {
        await _shellService.GoToAsync(WelcomePageViewModel.ViewName);
    }

    /// <summary>
    /// An unknown phone and a wrong PIN are told apart: the phone is looked up first.
    /// </summary>
    [RelayCommand]
    private async Task GoToHome()
    {
        // Trimmed so surrounding spaces do not break the lookup; a null entry becomes empty.
        var phone = PhoneNumber?.Trim() ?? string.Empty;
        IsConnectionBtnEnabled = false;
        ConnectionBtnLabel = AppResources.Loading_text_button;
        try
        {
            Subscription? subscription = null;
            // Only an exception whose message is exactly Subscription_NotFound is swallowed; any
            // other error reaches the outer catch and shows the generic external error.
            try
            {
                // An empty phone skips the lookup and is then treated like an unknown number.
                if (phone.Length > 0) subscription = await _subscriptionService.GetSubscriptionByPhoneNumber(phone);
            }
            catch (Exception ex) when (ex.Message == "Subscription_NotFound")
            {
            }
            // Both borders turn red because the phone is unknown, and the alert points at both
            // fields.
            if (subscription is null)
            {
                PhoneEntryBorder = Colors.Red;
                PinEntryBorderColor = Colors.Red;
                await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_Check_PIN_PhoneNumber, AppResources.Alert_Button_OK);
                return;
            }

            // An empty PIN fails without calling the service; the phone is known by now, so only
            // the PIN border turns red.
            if (string.IsNullOrEmpty(Pin) || !await _authenticationService.LoginAsync(phone, Pin))
            {
                PinEntryBorderColor = Colors.Red;
                await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_Check_PIN, AppResources.Alert_Button_OK);
                return;
            }

            // Saved only after a successful login, to Subscription.json in the app data directory.
            _subscriptionService.UpdateSubscriptionLocalData(subscription,
                Path.Combine(FileSystem.Current.AppDataDirectory, "Subscription.json"));
            // Registers the id of the user who has just logged in.
            _notificationService.RegisterUserDevice(_authenticationService.CurrentUserId);
            // The account id is the phone number from the looked-up subscription, not the typed
            // text.
            AppViewModel.AccountId = subscription.PhoneNumber;
            await AppViewModel.OpenViewAsync(HomePageViewModel.ViewName);
        }
        catch (Exception ex)
        {
            // Any other failure, including from login, saving or navigation, is logged and shown
            // as a generic error.
            Console.WriteLine(ex.Message);
            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
        }
        finally
        {
            // Runs on every return path, including the early ones, so the button is always
            // re-enabled and relabelled.
            IsConnectionBtnEnabled = true;
            ConnectionBtnLabel = AppResources.Login_text_button;
        }
    }

    [RelayCommand]
    private async Task ForgotPin()
    {
        var phone = PhoneNumber?.Trim() ?? string.Empty;
        // An empty phone is rejected before the confirmation popup is shown.
        if (phone.Length == 0)
        {
            PhoneEntryBorder = Colors.Red;
            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Hint_wrong_phone, AppResources.Alert_Button_OK);
            return;
        }
        // Any answer other than "yes" cancels the reset.
        if (await _shellService.ShowConfirmationPopup(AppResources.Popup_Reset_PIN_Message) != "yes")
        {
            return;
        }
        try
        {
            if (await _subscriptionService.ResetPINCode(phone))
            {
                await _shellService.DisplayAlert(AppResources.Alert_Title_Sucess, AppResources.Alert_Reset_PIN_Success, AppResources.Alert_Button_OK);
                return;
            }
            // A false result from the service shows the reset-failed alert.
            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_Reset_PIN_Failed, AppResources.Alert_Button_OK);
        }
        catch (Exception ex)
        {
            // Errors mark the phone red; Request_Not_Found gets its own message and any other
            // error gets the generic reset failure.
            PhoneEntryBorder = Colors.Red;
            await _shellService.DisplayAlert(AppResources.Alert_Title_Error,
                ex.Message == "Request_Not_Found" ? AppResources.Alert_Request_Not_Found : AppResources.Alert_Reset_PIN_Failed,
                AppResources.Alert_Button_OK);
        }
    }
}
