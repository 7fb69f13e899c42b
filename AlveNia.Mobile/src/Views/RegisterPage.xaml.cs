/*
 * Binds the injected view model, hands hardware back presses to its GoBackCommand, and moves focus
 * from the name entry to the phone entry.
 */
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class RegisterPage : ContentPage
{
	public RegisterPage(RegisterPageViewModel VM)
	{
		InitializeComponent();
		BindingContext = VM;
	}
	protected override bool OnBackButtonPressed()
	{

		if (BindingContext is not RegisterPageViewModel VM)
			return true;

		VM.GoBackCommand.Execute(this);

		// Returning true suppresses the platform's default back navigation, even when no view
		// model is bound.
		return true;
	}

    private void Entry_Completed(object sender, EventArgs e)
    {
        nameEntry.Unfocus();
        phoneEntry.Focus();
    }
}
