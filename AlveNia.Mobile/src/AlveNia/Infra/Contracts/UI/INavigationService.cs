/*
 * Declares Shell route navigation, with or without query parameters, and showing a toolkit Popup
 * over a given page with an awaitable result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

namespace AlveNia.Infra.Contracts.UI
{
    public interface INavigationService
    {
        Task GoToAsync(string page);
        Task GoToAsync(string page, IDictionary<string, object> parameters);
        Task<object> ShowPopupAsync<TPopup>(Page page, TPopup popup)
            where TPopup : Popup;
    }
}
