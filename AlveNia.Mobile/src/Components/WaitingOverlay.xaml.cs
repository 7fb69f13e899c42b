/*
 * A popup that exposes its Close through IPopupView, so code holding only that interface can close
 * it.
 */
using CommunityToolkit.Maui.Views;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Components;

public partial class WaitingOverlay : Popup, IPopupView
{
    public WaitingOverlay()
    {
        InitializeComponent();
    }

    void IPopupView.Close() => Close();
}
