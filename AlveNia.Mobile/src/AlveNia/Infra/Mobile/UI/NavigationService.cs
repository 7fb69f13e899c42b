/*
 * Implements the navigation contract by handing routes and parameter dictionaries straight to the
 * Shell given at construction. Popups go through the CommunityToolkit extension on the page passed
 * in. Each method returns the toolkit or Shell task directly, so callers await that call's
 * completion or the popup's result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using AlveNia.Infra.Contracts.UI;

namespace AlveNia.Infra.Mobile.UI
{
    public class NavigationService : INavigationService
    {
        Shell _shell;

        public NavigationService(Shell shell)
        {
            _shell = shell;
        }

        public Task GoToAsync(string page)
        {
            return _shell.GoToAsync(page);
        }

        public Task GoToAsync(string page, IDictionary<string, object> parameters)
        {
            return _shell.GoToAsync(page, parameters);
        }

        public Task<object> ShowPopupAsync<TPopup>(Page page, TPopup popup)
            where TPopup : Popup
        {
            return page.ShowPopupAsync(popup);
        }
    }
}
