/*
 * Drives the sign-up form. Each change of name, phone number or agreement re-validates that field,
 * sets its border colour and hint, and recomputes whether the sign-up button is enabled. IsBusy is
 * part of that rule, so the button is disabled while a subscription request runs. On success the
 * subscription id is passed to the validation page. On failure, a known error code in the
 * exception message picks the alert text, and the label and busy state are restored in every case.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// Sign-up: a name of at least three characters, a phone number of 6 to 15 digits (an optional
/// leading +) and the terms agreed enable the button, which creates the subscription.
/// </summary>
public partial class RegisterPageViewModel : ObservableObject
{
    private readonly IShellService _shellService;
    private readonly ISubscriptionService _subscriptionService;

    [ObservableProperty] private Color _nameEntryBorder = Colors.LightGray;
    [ObservableProperty] private string _userName = string.Empty;
    [ObservableProperty] private string _nameHelpMsg = string.Empty;
    [ObservableProperty] private Color _phoneEntryBorder = Colors.LightGray;
    [ObservableProperty] private string _phoneNumber = string.Empty;
    [ObservableProperty] private string _phoneHelpMsg = string.Empty;
    [ObservableProperty] private Color _checkBox = Colors.LightGray;
    [ObservableProperty] private bool _isAgree;
    [ObservableProperty] private bool _isSignupBtnEnabled;
    [ObservableProperty] private string _signupLabel = AppResources.Signup_text_button;
    [ObservableProperty] private bool _isBusy;

    public static string ViewName { get; set; } = null!;

    public RegisterPageViewModel(IShellService shellService, ISubscriptionService subscriptionService)
    {
        _shellService = shellService;
        _subscriptionService = subscriptionService;
    }

    /// <summary>
    /// A null or blank name gives a null or short length and so is invalid; surrounding spaces do
    /// not count toward the three characters.
    /// </summary>
    private bool IsNameValid => UserName?.Trim().Length >= 3;
    /// <summary>
    /// Only the ends are trimmed: "+1234567" is valid, "12345" has too few digits, and "12 3456"
    /// fails on its inner space.
    /// </summary>
    private bool IsPhoneValid => Regex.IsMatch(PhoneNumber?.Trim() ?? string.Empty, @"^\+?\d{6,15}$");

    partial void OnUserNameChanged(string value)
    {
        NameEntryBorder = IsNameValid ? Colors.LightGray : Colors.Red;
        NameHelpMsg = IsNameValid ? string.Empty : AppResources.Hint_wrong_name;
        UpdateSignupButton();
    }

    partial void OnPhoneNumberChanged(string value)
    {
        PhoneEntryBorder = IsPhoneValid ? Colors.LightGray : Colors.Red;
        PhoneHelpMsg = IsPhoneValid ? string.Empty : AppResources.Hint_wrong_phone;
        UpdateSignupButton();
    }

    partial void OnIsAgreeChanged(bool value)
    {
        CheckBox = value ? Colors.Green : Colors.LightGray;
        UpdateSignupButton();
    }

    /// <summary>
    /// Re-evaluated when IsBusy changes, so the button turns off during the request and back on
    /// afterwards.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => UpdateSignupButton();

    private void UpdateSignupButton() => IsSignupBtnEnabled = IsNameValid && IsPhoneValid && IsAgree && !IsBusy;

    [RelayCommand]
    private async Task GoBack()
    {
        await _shellService.GoToAsync(WelcomePageViewModel.ViewName);
    }

    [RelayCommand]
    private async Task Login()
    {
        await _shellService.GoToAsync(ConnectionPageViewModel.ViewName);
    }

    [RelayCommand]
    private async Task GoToValidationPage()
    {
        // The checks are repeated here because the command has no CanExecute of its own; IsBusy is
        // not rechecked.
        if (!IsNameValid || !IsPhoneValid || !IsAgree) return;
        IsBusy = true;
        SignupLabel = AppResources.Signup_text_button_loading;
        try
        {
            // The same trimmed values that were validated are sent.
            var subscriptionId = await _subscriptionService.CreateNewSubscription(new SubscriptionRequest
            {
                UserName = UserName.Trim(),
                PhoneNumber = PhoneNumber.Trim()
            });
            await _shellService.GoToAsync(ValidationPageViewModel.ViewName,
                new Dictionary<string, object> { { "SubscriptionId", subscriptionId } });
        }
        catch (Exception ex)
        {
            // Known codes in the exception message get their own alert; anything else gets the
            // generic error.
            var message = ex.Message switch
            {
                "PhoneNumber_Exist" => AppResources.Alert_PhoneNumber_Exist,
                "User_Already_Subscribed" => AppResources.Alert_User_Already_Subscribed,
                "Invalid_Phone_Number" => AppResources.Alert_Invalid_Phone_Number,
                "Empty_Subscription_Request" => AppResources.Alert_Empty_Subscription_Request,
                _ => AppResources.Alert_External_Error
            };
            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, message, AppResources.Alert_Button_OK);
        }
        finally
        {
            // Reset in finally so the form is usable again after either success or failure.
            IsBusy = false;
            SignupLabel = AppResources.Signup_text_button;
        }
    }
}
