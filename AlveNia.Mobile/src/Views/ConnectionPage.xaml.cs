/*
 * Code-behind that routes the hardware back button to the view model and sets initial input focus.
 */
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class ConnectionPage : ContentPage
{
    public ConnectionPage(ConnectionPageViewModel VM)
    {
        InitializeComponent();
        BindingContext = VM;
    }
    protected override bool OnBackButtonPressed()
    {
        var viewModel = (ConnectionPageViewModel)BindingContext;
        viewModel?.GoBackCommand.Execute(this);
        // Returning true cancels the default back navigation, leaving it to GoBackCommand.
        return true;
    }
    private void pinEntry_Loaded(object sender, EventArgs e)
    {
        // A visible phone field takes focus; otherwise the first PIN box does.
        if (PhoneField.IsVisible)
        {
            phoneEntry.Focus();
            return;
        }
        (pinEntry.FindByName("pin1") as Entry).Focus();
    }

}
