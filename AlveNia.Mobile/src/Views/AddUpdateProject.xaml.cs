/*
 * Code-behind for a MAUI page that uses its injected view model as the binding context, passes the
 * page's appearing event on to it, and outlines the project-name entry in red while it is blank.
 */
using AlveNia.Core.Model.Schedule.Services;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class AddUpdateProject : ContentPage
{
    private IProjectService _projectService;

    public AddUpdateProject(AddUpdateProjectViewModel VM, IProjectService projectService)
    {
        InitializeComponent();

        this.BindingContext = VM;
        _projectService = projectService;
    }
    /// <summary>
    /// If BindingContext is null, the cast yields null and the null-conditional call skips the view
    /// model's OnAppearing.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((AddUpdateProjectViewModel)BindingContext)?.OnAppearing();
    }

    private void ProjectName_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Whitespace-only text such as "   " counts as blank, so it also turns the border red.
        if (string.IsNullOrWhiteSpace(projectName.Text))
        {
            projectNameBorder.Stroke = Colors.Red;
        }
        else
        {
            projectNameBorder.Stroke = Colors.Gray;
        }
    }
}
