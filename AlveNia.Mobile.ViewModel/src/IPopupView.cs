/*
 * Declares a popup handle whose only member is Close.
 */
namespace AlveNia.Mobile.ViewModel;

public interface IPopupView
{
    void Close();
}
