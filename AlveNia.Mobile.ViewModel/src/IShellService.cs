using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlveNia.Mobile.ViewModel;

public interface IShellService
{
    /// <summary>
    /// Navigates to the given page.
    /// </summary>
    Task GoToAsync(string page);

    Task GoToAsync(string page, IDictionary<string, object> parameters);

    /// <summary>
    /// Displays a single‐button alert (pop‐up modal).
    /// </summary>
    Task DisplayAlert(string title, string message, string cancel);

    /// <summary>
    /// Displays a waiting/loading overlay and returns a view that can be closed to dismiss it.
    /// </summary>
    IPopupView ShowWaitingOverlay();

    /// <summary>
    /// Displays a confirmation popup in the app with Yes/No options.
    /// </summary>
    /// <param name="message">The confirmation message to display</param>
    /// <returns>Task that completes with the user's selection</returns>
    Task<string> ShowConfirmationPopup(string message);
}
