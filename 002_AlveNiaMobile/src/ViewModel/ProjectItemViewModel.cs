namespace AlveNia.Mobile.ViewModel;

// SHELL: to be written
public partial class ProjectItemViewModel
{
}
