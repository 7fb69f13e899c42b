/*
 * Drives the app on a simulated phone through onboarding and account flows: language choice,
 * welcome slides, sign-up with PIN confirmation, sign-in, PIN reset, the account page, language
 * switching, unsubscribing and logging out. Each test starts a TestPhone, sends text commands with
 * Run and checks the returned screen text. Some tests also read view models on the UI thread
 * through PhonePlatform.Ui.Invoke, or check files in the phone's data folder. PINs come from the
 * BackendFixture's printed SMS lines via LastPin. Restart tests start two phones on one data
 * folder, so what the first saved is what the second loads. AccountTests holds the static helpers
 * that OnboardingTests imports with using static.
 */
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.Persistance;
using AlveNia.Mobile.ViewModel;
using AlveNia.Mobile.Views;
using Host;
using Microsoft.Extensions.DependencyInjection;
using static AlveNia.Tests.AccountTests;

namespace AlveNia.Tests;

/// <summary>
/// Joins the backend collection, so these tests run one at a time and talk to the BackendFixture's
/// server process.
/// </summary>
[Collection(BackendCollection.Name)]
public class OnboardingTests(BackendFixture backend) : IClassFixture<BackendFixture>
{
    [Fact]
    public void After_a_sign_up_a_restart_goes_straight_home_signed_in()
    {
        // The folder outlives both phones: the first phone is disposed at the end of its using
        // block before the second starts on the same folder.
        var data = TestPhone.NewDataFolder();
        string number;
        using (var phone = TestPhone.Start(data))
        {
            // The first screen is the language list, in which one entry is labelled "(Arabic)".
            Assert.Contains("(Arabic)", phone.Show());
            number = phone.SignUp(backend);
        }
        using var restarted = TestPhone.Start(data);

        // Reaching HomePage rather than the language page after the restart shows that the stored
        // subscription was picked up at startup.
        restarted.WaitFor<HomePage>();
        Assert.Equal(number, AccountId(restarted));
    }

    [Fact]
    public void Arabic_is_shown_right_to_left_and_kept_for_the_next_start()
    {
        var data = TestPhone.NewDataFolder();
        using (var phone = TestPhone.Start(data))
        {
            // Tapping Arabic returns a screen with the Arabic title, and RightToLeft then checks
            // the page's effective flow direction.
            Assert.Contains("\"مشاريعك\"", phone.Run("tap Arabic"));
            Assert.True(RightToLeft(phone));
            phone.Run("back");
            // French must switch the flow back to left-to-right, so the direction follows the
            // chosen language and does not simply stay set.
            Assert.Contains("\"Vos projets\"", phone.Run("tap French"));
            Assert.False(RightToLeft(phone));
            phone.Run("back");
            // Arabic is chosen last, so the restarted phone is expected to start right-to-left.
            phone.Run("tap Arabic");
        }
        using var restarted = TestPhone.Start(data);

        // With no sign-up done, the restart lands on the language page again, but the saved Arabic
        // choice keeps it right-to-left.
        restarted.Page<LanguagePage>();
        Assert.True(RightToLeft(restarted));
    }

    [Fact]
    public void Welcome_shows_three_slides_and_opens_sign_up_and_sign_in()
    {
        using var phone = TestPhone.Start();

        // Each screen reports its slide counter, and each swipe moves on by one, from 1 to 3.
        Assert.Contains("(slide 1 of 3)", phone.Run("tap English"));
        Assert.Contains("(slide 2 of 3)", phone.Run("swipe"));
        Assert.Contains("(slide 3 of 3)", phone.Run("swipe"));
        phone.Run("tap \"Sign up\"");
        phone.Page<RegisterPage>();
        // "<-" is the page's back arrow. From RegisterPage it returns to the welcome slides, and
        // two "back" commands from ConnectionPage reach LanguagePage.
        phone.Run("tap <-");
        phone.Run("tap \"Log in\"");
        phone.Page<ConnectionPage>();
        phone.Run("back");
        phone.Run("back");
        phone.Page<LanguagePage>();
    }

    [Fact]
    public void Registering_creates_the_subscription_and_opens_the_pin_page()
    {
        using var phone = TestPhone.Start();

        // Register leaves the phone on ValidationPage. By then the view model holds the server's
        // subscription id, and the backend has printed a four-digit PIN for the number.
        var number = Register(phone);

        Assert.NotEmpty(Vm<ValidationPageViewModel>(phone).SubscriptionId);
        Assert.Matches(@"^\d{4}$", backend.LastPin(number));
    }

    [Fact]
    public void Registration_mistakes_are_shown_and_a_taken_phone_refused()
    {
        string number;
        // Another phone signs this number up first, so registering it again here hits an already
        // taken number.
        using (var other = TestPhone.Start()) number = other.SignUp(backend);
        using var phone = TestPhone.Start();
        phone.Run("tap English");
        phone.Run("tap \"Sign up\"");

        // Errors appear as each field is typed: "Al" is too short for a name, and "12ab" is not a
        // phone number.
        Assert.Contains("Enter a valid name.", phone.Run("type nameEntry Al"));
        Assert.Contains("Enter a valid phone number.", phone.Run("type phoneEntry 12ab"));
        phone.Run("type nameEntry Grace Hopper");
        // With valid fields the button is still disabled until the agreement box is checked.
        Assert.Contains("Button \"Sign up\" (disabled)", phone.Run($"type phoneEntry {number}"));
        phone.Run("check \"I agree\"");
        // WithAlert waits for the server's refusal. While the alert is open the button reads
        // "Signing up..." and is disabled; answering OK restores it and leaves the phone on
        // RegisterPage.
        var screen = WithAlert(phone, phone.Run("tap \"Sign up\""));

        Assert.Contains("\"This phone number is already registered.\"", screen);
        Assert.Contains("Button \"Signing up...\" (disabled)", screen);
        Assert.DoesNotContain("Signing up", phone.Run("answer OK"));
        phone.Page<RegisterPage>();
    }

    [Fact]
    public void A_wrong_pin_is_marked_and_the_right_one_opens_the_invite()
    {
        var data = TestPhone.NewDataFolder();
        using var phone = TestPhone.Start(data);
        var number = Register(phone);
        var pin = backend.LastPin(number);

        // OtherPin always differs from the real PIN, so Confirm fails: the PIN border turns red
        // and the phone stays on ValidationPage.
        TypePin(phone, OtherPin(pin));
        Assert.Contains("\"Wrong PIN code.\"", phone.Run("tap Confirm"));
        Assert.Equal(Colors.Red, Vm<ValidationPageViewModel>(phone).PinBorderColor);
        phone.Page<ValidationPage>();

        TypePin(phone, pin);
        phone.Run("tap Confirm");
        // The right PIN leads to the project invite, and the stored subscription then holds this
        // number marked as confirmed.
        phone.WaitFor<CreateProjectInvite>();
        Assert.Equal(number, AccountId(phone));
        var stored = State(phone).GetSubscription();
        Assert.Equal((number, true), (stored.PhoneNumber, stored.IsConfirmed));
    }

    [Fact]
    public async Task The_invite_saves_a_new_project_with_the_scanned_modem()
    {
        using var phone = TestPhone.Start();
        var number = phone.SignUp(backend);

        phone.Run("tap \"Scan QR code\"");
        // Scanning from the invite records "CreateProjectInvite" as the view to go back to.
        Assert.Equal("CreateProjectInvite", PhonePlatform.Ui.Invoke(() => App(phone).PreviousView));
        // "scan" feeds the code as if read by the camera. After pairing, project settings hold the
        // modem id as the number 20000001 and its text as ModemRef.
        phone.Run("scan 20000001");
        phone.Run("tap \"Pair modem\"");
        phone.WaitFor<ProjectSettingsPage>();
        var settings = Vm<ProjectSettingsViewModel>(phone);
        Assert.Equal((20000001UL, "20000001"), (settings.Project.ModemId!.Value, settings.ModemRef));
        phone.Run("type projectName Orchard");
        phone.Run("type size 12");
        phone.Run("tap \"Add project\"");

        phone.WaitFor<ProjectDevicesView>();
        // The account must have exactly one stored project: the one just added, with the typed
        // name and the scanned modem.
        var project = Assert.Single(await State(phone).LoadProjects(number));
        Assert.Equal(("Orchard", 20000001UL), (project.Name, project.ModemId!.Value));
    }
}

[Collection(BackendCollection.Name)]
public class AccountTests(BackendFixture backend) : IClassFixture<BackendFixture>
{
    /// <summary>
    /// Resolves the app's ApplicationService from the phone's own MAUI service provider, so each
    /// phone has its own instance.
    /// </summary>
    internal static ApplicationService App(Phone phone) => phone.MauiApp.Services.GetRequiredService<ApplicationService>();

    internal static IStateService State(Phone phone) => phone.MauiApp.Services.GetRequiredService<IStateService>();

    /// <summary>
    /// Read through PhonePlatform.Ui.Invoke, like every view and view-model read in these tests.
    /// </summary>
    internal static string AccountId(Phone phone) => PhonePlatform.Ui.Invoke(() => App(phone).AccountId);

    /// <summary>
    /// Casts the current page's BindingContext to T. This throws if the page is bound to another
    /// view model or if no page is shown.
    /// </summary>
    internal static T Vm<T>(Phone phone) => PhonePlatform.Ui.Invoke(() => (T)phone.CurrentPage!.BindingContext);

    /// <summary>
    /// EffectiveFlowDirection is the direction the page ends up with, including what it inherits,
    /// not only its own FlowDirection setting.
    /// </summary>
    internal static bool RightToLeft(Phone phone) =>
        PhonePlatform.Ui.Invoke(() => ((IVisualElementController)phone.CurrentPage!).EffectiveFlowDirection.HasFlag(EffectiveFlowDirection.RightToLeft));

    // A first server call can outlast a command.
    internal static string WithAlert(Phone phone, string screen)
    {
        // Runs "wait 0.1" up to 100 times, until at least one alert is shown. It returns the
        // latest screen, or the given screen unchanged if an alert was already up; if no alert
        // appears, it returns the last screen without failing.
        for (var tries = 0; tries < 100 && PhonePlatform.Ui.Invoke(() => phone.Alerts.Count) == 0; tries++) screen = phone.Run("wait 0.1");
        return screen;
    }

    internal static string Register(Phone phone)
    {
        // A fresh random number for each registration ("+3370" and seven digits) keeps tests from
        // colliding on numbers the backend already knows.
        var number = BackendCollection.NewPhone();
        foreach (var command in new[] { "tap English", "tap \"Sign up\"", "type nameEntry Ada Lovelace", $"type phoneEntry {number}", "check \"I agree\"", "tap \"Sign up\"" })
            phone.Run(command);
        phone.WaitFor<ValidationPage>();
        return number;
    }

    internal static void TypePin(Phone phone, string pin)
    {
        // Each digit goes into its own entry: for "4821", 4 goes into pin1 and 1 into pin4.
        for (var i = 0; i < pin.Length; i++) phone.Run($"type pin{i + 1} {pin[i]}");
    }

    /// <summary>
    /// Returns a four-digit PIN that always differs from the given one: "0000" gives "1111", and
    /// any other PIN gives "0000".
    /// </summary>
    internal static string OtherPin(string pin) => pin == "0000" ? "1111" : "0000";

    private static string LogIn(Phone phone, string number, string pin)
    {
        // Returns the screen right after the tap. Callers wrap it in WithAlert when a server reply
        // alert is expected.
        phone.Run($"type phoneEntry {number}");
        TypePin(phone, pin);
        return phone.Run("tap \"Log in\"");
    }

    // A subscriber signed up on another phone; this one on the sign-in page.
    private (string Number, Phone Phone) OnSignInPage()
    {
        // The number is signed up on a phone that is then disposed, so the new phone has no local
        // subscription. The caller must dispose the returned phone.
        string number;
        using (var other = TestPhone.Start()) number = other.SignUp(backend);
        var phone = TestPhone.Start();
        phone.Run("tap English");
        phone.Run("tap \"Log in\"");
        return (number, phone);
    }

    // A new subscriber: invitation → home → account shortcut.
    private string OnAccountPage(Phone phone, string name = "Ada Lovelace")
    {
        var number = phone.SignUp(backend, name);
        phone.Run("tap \"Go to home page\"");
        phone.WaitFor<HomePage>();
        Assert.Equal(number, AccountId(phone));
        phone.Run("tap Account");
        var account = (AccountViewModel)phone.WaitFor<AccountPage>().BindingContext;
        // UserAbrivation becoming non-null means the page has loaded the subscriber. After 100
        // waits the loop gives up without failing.
        for (var tries = 0; tries < 100 && PhonePlatform.Ui.Invoke(() => account.UserAbrivation) == null; tries++) phone.Run("wait 0.1");
        return number;
    }

    /// <summary>
    /// The file where the app keeps the signed-in subscription; whether it exists tells whether the
    /// phone still holds one.
    /// </summary>
    private static string SubscriptionFile(string data) => Path.Combine(data, "appdata", "Subscription.json");

    [Fact]
    public void A_subscriber_signs_in_on_another_phone_and_reaches_home()
    {
        var (number, phone) = OnSignInPage();
        using var _ = phone;

        // The PIN printed at sign-up on the other phone signs in here, and this phone then stores
        // the subscription itself.
        LogIn(phone, number, backend.LastPin(number));

        phone.WaitFor<HomePage>();
        Assert.Equal(number, AccountId(phone));
        Assert.Equal(number, State(phone).GetSubscription().PhoneNumber);
    }

    [Fact]
    public void Sign_in_mistakes_are_marked_and_back_returns_to_welcome()
    {
        var (number, phone) = OnSignInPage();
        using var _ = phone;
        var page = Vm<ConnectionPageViewModel>(phone);

        // An unknown number marks both the phone and PIN borders red, and the button shows
        // "Loading..." disabled while the alert is open.
        var screen = WithAlert(phone, LogIn(phone, BackendCollection.NewPhone(), "1234"));
        Assert.Contains("\"Check your phone number and PIN code.\"", screen);
        Assert.Contains("Button \"Loading...\" (disabled)", screen);
        phone.Run("answer OK");
        Assert.Equal((Colors.Red, Colors.Red), (page.PhoneEntryBorder, page.PinEntryBorderColor));

        // For a known number with a wrong PIN, only the PIN border stays red, and the phone border
        // goes back to LightGray.
        Assert.Contains("\"Check the PIN code and try again.\"", WithAlert(phone, LogIn(phone, number, OtherPin(backend.LastPin(number)))));
        phone.Run("answer OK");
        Assert.Equal((Colors.LightGray, Colors.Red), (page.PhoneEntryBorder, page.PinEntryBorderColor));

        // Asking for a new PIN for an unregistered number gets "Request not found." from the
        // server.
        phone.Run($"type phoneEntry {BackendCollection.NewPhone()}");
        phone.Run("tap \"Forgot PIN?\"");
        Assert.Contains("\"Request not found.\"", WithAlert(phone, phone.Run("tap Yes")));
        phone.Run("answer OK");

        // Both the page's Back button and the system back return from the sign-in page to
        // WelcomePage.
        phone.Run("tap Back");
        phone.Page<WelcomePage>();
        phone.Run("tap \"Log in\"");
        phone.Run("back");
        phone.Page<WelcomePage>();
    }

    [Fact]
    public void A_forgotten_pin_is_replaced_by_a_new_one_sent_by_sms()
    {
        var (number, phone) = OnSignInPage();
        using var _ = phone;
        // LastPin returns the latest PIN line for the number, so reading it before and after the
        // reset gives the old and new PINs.
        var oldPin = backend.LastPin(number);

        phone.Run($"type phoneEntry {number}");
        Assert.Contains("\"Send a new PIN code by SMS?\"", phone.Run("tap \"Forgot PIN?\""));
        Assert.Contains("\"A new PIN code has been sent to you by SMS.\"", WithAlert(phone, phone.Run("tap Yes")));
        phone.Run("answer OK");

        var newPin = backend.LastPin(number);
        if (newPin != oldPin) // the new random PIN may repeat the old one
        {
            Assert.Contains("\"Check the PIN code and try again.\"", WithAlert(phone, LogIn(phone, number, oldPin)));
            phone.Run("answer OK");
        }
        // Whether or not the PINs are equal, the latest PIN must sign in.
        LogIn(phone, number, newPin);
        phone.WaitFor<HomePage>();
    }

    [Fact]
    public void The_account_page_shows_the_subscriber_and_the_app_version_and_its_arrow_returns_home()
    {
        using var phone = TestPhone.Start();

        // With this three-word name the page shows "Grace" and "Hopper" on two lines and the
        // initials "GB". number[5..] drops "+3370", leaving the seven random digits.
        var number = OnAccountPage(phone, "Grace Brewster Hopper");

        var screen = phone.Show();
        Assert.Contains($"Label \"Grace\nHopper\"\n  Label \"GB\"\n  Label \"{number[5..]}\"\n  Label \"{PhonePlatform.Ui.Invoke(() => AppInfo.Version)}\"", screen);
        // The picker offers the three languages, with English selected.
        Assert.Contains("Picker #languagePicker \"English\" title \"Language\" {English | العربية | Français}", screen);
        phone.Run("tap <-");
        phone.Page<HomePage>();
    }

    [Fact]
    public void Picking_arabic_returns_home_right_to_left_and_english_is_kept_as_british_english()
    {
        var data = TestPhone.NewDataFolder();
        using var phone = TestPhone.Start(data);
        OnAccountPage(phone);

        // Picking Arabic returns to HomePage right-to-left and stores "ar-SA" in preferences.json.
        // Picking English later stores "en-GB".
        phone.Run("pick languagePicker العربية");

        phone.WaitFor<HomePage>();
        Assert.Contains("\"مشاريعي\"", phone.Show());
        Assert.True(RightToLeft(phone));
        Assert.Contains("ar-SA", File.ReadAllText(Path.Combine(data, "preferences.json")));

        // The account tab is tapped by its Arabic label because the interface is now in Arabic.
        phone.Run("tap الحساب");
        phone.WaitFor<AccountPage>();
        phone.Run("pick languagePicker English");
        phone.WaitFor<HomePage>();
        Assert.Contains("en-GB", File.ReadAllText(Path.Combine(data, "preferences.json")));
    }

    [Fact]
    public void Unsubscribing_removes_the_subscription_after_confirmation()
    {
        var data = TestPhone.NewDataFolder();
        using var phone = TestPhone.Start(data);
        var number = OnAccountPage(phone);

        // No keeps the page and the subscription file. Yes deletes the file, clears AccountId to
        // "" and opens ConnectionPage, after which the server refuses the old number and PIN.
        Assert.Contains("\"Do you really want to unsubscribe?\"", phone.Run("tap Unsubscribe"));
        phone.Run("tap No");
        phone.Page<AccountPage>();
        Assert.True(File.Exists(SubscriptionFile(data)));

        phone.Run("tap Unsubscribe");
        phone.Run("tap Yes");
        phone.WaitFor<ConnectionPage>();
        Assert.False(File.Exists(SubscriptionFile(data)));
        Assert.Equal("", AccountId(phone));
        Assert.Contains("\"Check your phone number and PIN code.\"", WithAlert(phone, LogIn(phone, number, backend.LastPin(number))));
    }

    [Fact]
    public async Task Logging_out_keeps_a_restart_on_the_language_page()
    {
        var data = TestPhone.NewDataFolder();
        using (var phone = TestPhone.Start(data))
        {
            OnAccountPage(phone);

            // Logout also deletes the subscription file and clears AccountId, like unsubscribing.
            phone.Run("tap Logout");

            phone.WaitFor<ConnectionPage>();
            Assert.False(File.Exists(SubscriptionFile(data)));
            Assert.Equal("", AccountId(phone));
        }
        using var restarted = TestPhone.Start(data);

        // After the restart there is no token to restore, and after a second's wait the app is on
        // the language page.
        Assert.False(await restarted.MauiApp.Services.GetRequiredService<IAuthenticationService>().TryRestoreTokenAsync());
        restarted.Run("wait 1");
        restarted.Page<LanguagePage>();
    }
}
