/*
 * Page that receives its view model through the constructor, binds it as BindingContext, and
 * passes each appearance on to that view model.
 */
using AlveNia.Mobile.ViewModel;
using AlveNia.Core.Model.Accounts.Services;
using CommunityToolkit.Mvvm.Input;

namespace AlveNia.Mobile.Views;

public partial class LanguagePage : ContentPage
{
    private readonly IAuthenticationService _authenticationService;
    public LanguagePage(LanguagePageViewModel VM)
    {
        InitializeComponent();
        BindingContext = VM;
    }
    /// <summary>
    /// Passing the appearance on is skipped when BindingContext is null; a BindingContext of any
    /// other type makes the cast throw.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((LanguagePageViewModel)BindingContext)?.OnAppearing();
    }
}
