// Stands in for the phone: starts the app as Android does and shows its screen as text (see Phone.cs).
// Usage: Host [--data DIR] [--script FILE]; the app reads API_SERVER_URL from the environment itself.
using Host;

string data = "data", script = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--script") script = args[i + 1];
}
PhonePlatform.Install(data);
using var phone = Phone.Start(AlveNia.Mobile.MauiProgram.CreateMauiApp);
using var input = script != null ? File.OpenText(script) : Console.In;
phone.Repl(input, echo: script != null);
