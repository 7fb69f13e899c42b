namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// An item of the home page's project list.
/// </summary>
public class ProjectItemViewModel
{
    public ProjectItemViewModel(ApplicationService appViewModel, ProjectViewModel project)
    {
        Project = project;
    }

    public ProjectViewModel Project { get; }
}
