/*
 * Page whose hardware back presses run its view model's GoBackCommand instead of the default back
 * navigation.
 */
namespace AlveNia.Mobile.Views;

using ViewModel;

public partial class WelcomePage
{
    public WelcomePage(WelcomePageViewModel viewModel)
    {
        BindingContext = viewModel;

        this.InitializeComponent();
    }

    protected override bool OnBackButtonPressed() {
        if (BindingContext is WelcomePageViewModel viewModel) {
            viewModel.GoBackCommand.Execute(this);
        }

        // Returning true marks the press as handled, even when no view model is bound.
        return true;
    }
}
