/*
 * Code-behind for a page that receives its view model through the constructor, binds it, and
 * forwards each appearance to that view model's OnAppearing.
 */
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class ProjectSettingsPage : ContentPage
{
    public ProjectSettingsPage( ProjectSettingsViewModel VM )
    {
        InitializeComponent();
        // OnAppearing finds the view model here; if the binding context is replaced with another
        // type, forwarding is skipped.
        BindingContext = VM;
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as ProjectSettingsViewModel)?.OnAppearing();
    }

    private   void ProjectName_TextChanged( object sender, TextChangedEventArgs e )
    {
    }
}
