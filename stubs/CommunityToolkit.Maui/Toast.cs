// Stands in for CommunityToolkit.Maui's Toast: there is no screen, so the text goes to the console.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast
    {
        string _text = "";

        public static Toast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
            new() { _text = text };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine("[Toast] " + _text);
            return Task.CompletedTask;
        }
    }
}
