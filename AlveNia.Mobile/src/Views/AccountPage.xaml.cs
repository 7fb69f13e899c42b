/*
 * Code-behind that forwards page appearance and language-picker changes to the injected
 * AccountViewModel.
 */
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class AccountPage : ContentPage
{
	public AccountPage(AccountViewModel VM)
	{
		InitializeComponent();
		BindingContext = VM;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((AccountViewModel)BindingContext)?.OnAppearingAsync();
    }


    /// <summary>
    /// Every picker index change triggers the view model's language selection.
    /// </summary>
    private void languagePicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        ((AccountViewModel)this.BindingContext)?.SelectLanguage();
    }
}
