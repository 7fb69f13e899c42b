/*
 * Shows the validation page bound to an injected view model, and hands hardware back presses to
 * that view model's back command.
 */
using CommunityToolkit.Maui.Core.Extensions;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class ValidationPage : ContentPage
{
    public ValidationPage(ValidationPageViewModel VM)
    {
        InitializeComponent();

        BindingContext = VM;
    }

    protected override bool OnBackButtonPressed()
    {
        ((ValidationPageViewModel)BindingContext)?.GoBackCommand.Execute(this);
        // Returning true cancels the default back navigation.
        return true;
    }
}
