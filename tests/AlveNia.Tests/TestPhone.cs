using AlveNia.Mobile;
using AlveNia.Mobile.Views;
using Host;

namespace AlveNia.Tests;

/// <summary>
/// Starts the app in the phone stand-in, in a data folder of its own unless one is given.
/// </summary>
public static class TestPhone
{
    public static Phone Start(string data = null, TextWriter output = null)
    {
        PhonePlatform.Install(data ?? NewDataFolder());
        return Phone.Start(MauiProgram.CreateMauiApp, output ?? TextWriter.Null);
    }

    /// <summary>
    /// Registers a new user through the screens and confirms the PIN that the backend sent;
    /// the phone then shows the invitation to create a project. Returns the phone number.
    /// </summary>
    public static string SignUp(this Phone phone, BackendFixture backend, string name = "Ada Lovelace")
    {
        var number = BackendCollection.NewPhone();
        foreach (var command in new[] { "tap English", "tap Sign up", $"type nameEntry {name}", $"type phoneEntry {number}", "check I agree", "tap Sign up" })
        {
            phone.Run(command);
        }
        phone.WaitFor<ValidationPage>();
        var pin = backend.LastPin(number);
        for (var digit = 0; digit < pin.Length; digit++)
        {
            phone.Run($"type pin{digit + 1} {pin[digit]}");
        }
        phone.Run("tap Confirm");
        phone.WaitFor<CreateProjectInvite>();
        return number;
    }

    public static string NewDataFolder() => Directory.CreateTempSubdirectory("alvenia-").FullName;

    public static T Page<T>(this Phone phone) where T : Page => Assert.IsType<T>(PhonePlatform.Ui.Invoke(() => phone.CurrentPage));

    /// <summary>
    /// The page that a command opens once its server calls are done: commands return when the
    /// app is idle, which a first (cold) call can outlast.
    /// </summary>
    public static T WaitFor<T>(this Phone phone) where T : Page
    {
        for (var tries = 0; tries < 100 && PhonePlatform.Ui.Invoke(() => phone.CurrentPage) is not T; tries++)
        {
            Thread.Sleep(100);
        }
        return phone.Page<T>();
    }
}
