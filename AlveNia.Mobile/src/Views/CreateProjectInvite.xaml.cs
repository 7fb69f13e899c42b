/*
 * Builds the page's XAML layout, then binds it to the supplied view model.
 */
namespace AlveNia.Mobile.Views;

using ViewModel;

public partial class CreateProjectInvite : ContentPage
{
    public CreateProjectInvite(CreateProjectInviteViewModel VM)
    {
        InitializeComponent();
        BindingContext = VM;
    }
}
