/*
 * Builds the row template for the home page's project list. Each row is a ProjectItem whose data
 * properties bind to fields of the row's Project. Its action properties bind to commands on the
 * HomePageViewModel that sits higher in the visual tree, so all rows share one set of page
 * commands.
 */
namespace AlveNia.Mobile.Views;

using Microsoft.Maui.Layouts;
using ViewModel;
using ViewModel.Core;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Model;
using CommunityToolkit.Maui.Views;
using Helpers;

using AlveNia.Core.Model;
using AlveNia.Core.Model.LogModel;
using AlveNia.Core.ViewModel;
using AlveNia.Mobile.AlertScreen;
using AlveNia.Mobile.CostumControls;
using AlveNia.Mobile.ViewModel.Abstract;
using AlveNia.Services;
using AlveNia.Services.ApiClient;
using Constants = ViewModel.Constants;

/// <summary>
/// Represents the home page view with project list and operations.
/// </summary>
public partial class HomePage : ContentPage
{
    /// <summary>
    /// Creates the template that shows one project of the list with its operations.
    /// </summary>
    static DataTemplate CreateProjectItemTemplate()
    {
        // The factory lambda runs for each row the list creates, so every row gets its own
        // ProjectItem, bound against that row's binding context.
        return new DataTemplate(() =>
        {
            var projectItem = new ProjectItem();

            // These paths start at the row's Project. ServerTime goes one level deeper through
            // State, and if State is null that binding simply yields no value.
            projectItem.SetBinding(ProjectItem.ProjectNameProperty, "Project.Name");
            projectItem.SetBinding(ProjectItem.ProjectIdProperty, "Project.Id");
            projectItem.SetBinding(ProjectItem.ProjectLocationProperty, "Project.Location");
            projectItem.SetBinding(ProjectItem.ServerTimeProperty, "Project.State.ServerTime");
            projectItem.SetBinding(ProjectItem.ProjectSizeProperty, "Project.Size");
            projectItem.SetBinding(ProjectItem.ProjectPlantingProperty, "Project.Planting");
            projectItem.SetBinding(ProjectItem.ModemIdProperty, "Project.ModemId");
            // The path "." binds the whole row object, not one of its members.
            projectItem.SetBinding(ProjectItem.ItemProperty, ".");

            // The commands live on the page's view model, not on the row. A plain path would look
            // for them on the row and resolve to nothing.
            projectItem.SetBinding(ProjectItem.UpdateProjectProperty, PageCommand("UpdateProjectCommand"));
            projectItem.SetBinding(ProjectItem.DeleteProjectProperty, PageCommand("DeleteProjectCommand"));
            projectItem.SetBinding(ProjectItem.PairModemProperty, PageCommand("PairModemCommand"));
            projectItem.SetBinding(ProjectItem.UnpairModemProperty, PageCommand("UnpairModemCommand"));
            projectItem.SetBinding(ProjectItem.ReplaceModemProperty, PageCommand("ReplaceModemCommand"));
            projectItem.SetBinding(ProjectItem.ScheduleBtnProperty, PageCommand("GoToDeviceListViewCommand"));

            return projectItem;
        });
    }

    /// <summary>
    /// Binds to a command of the page's view model found among the item's ancestors.
    /// </summary>
    static Binding PageCommand(string commandName)
    {
        // FindAncestorBindingContext walks up from the row to the first ancestor whose
        // BindingContext is a HomePageViewModel, then binds the named command on it.
        return new Binding(commandName,
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(HomePageViewModel)));
    }
}
