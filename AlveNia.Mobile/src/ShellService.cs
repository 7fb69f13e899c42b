/*
 * Wraps a MAUI Shell behind IShellService for navigation, alerts and popups; navigation and alerts
 * use the injected shell, while popups open on Shell.Current.
 */
using Microsoft.Maui.Controls;
using System.Windows;
using AlveNia.Mobile.Components;
using AlveNia.Mobile.ViewModel;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace AlveNia.Mobile;
public class ShellService : IShellService
{

    private Shell _shell;

    public ShellService(Shell shell)
    {
        _shell = shell;
    }

    public async Task GoToAsync(string page)
    {
        await _shell.GoToAsync(page);
    }

    public async Task GoToAsync(string page, IDictionary<string, object> parameters)
    {
        await _shell.GoToAsync(page, parameters);
    }

    public async Task DisplayAlert(string title , string message , string cancel)
    {
        await _shell.DisplayAlert(title, message, cancel);
    }

    public IPopupView ShowWaitingOverlay()
    {
        // The popup is shown without awaiting and returned, so the caller can close it once its
        // work ends.
        var popup = new WaitingOverlay();
        Shell.Current.ShowPopup(popup);
        return popup;
    }
    public async Task<string> ShowConfirmationPopup(string message)
    {
        var popup = new DeleteProjectPopup(message);

        var result = await Shell.Current.ShowPopupAsync(popup);

        // Any non-string result, including null, becomes an empty string.
        return result is string s ? s : string.Empty;
    }



}
