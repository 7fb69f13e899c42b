using AlveNia.Mobile;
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

    public static string NewDataFolder() => Directory.CreateTempSubdirectory("alvenia-").FullName;

    public static T Page<T>(this Phone phone) where T : Page => Assert.IsType<T>(PhonePlatform.Ui.Invoke(() => phone.CurrentPage));
}
