using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.ViewModel;


namespace AlveNia.Mobile.Views;

public partial class HistoryView : ContentPage
{
    public HistoryViewModel _viewModel;

    /// <summary>
    /// Recibe un HistoryViewModel por DI con lo cual el ViewModel viene con inyecciones
    /// Adicional a esto crear el binding context
    /// </summary>
    /// <param name="historyViewModel"></param>
    public HistoryView(HistoryViewModel historyViewModel)
    {
        InitializeComponent();
        _viewModel = historyViewModel;
        BindingContext = _viewModel;
    }

    /// <summary>
    /// Emula OnAppearing en ViewModel
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        CollectionView.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
        _viewModel?.OnAppearingAsync();
    }

    /// <summary>
    /// Sobreescribiendo este metodo se puede usar la misma navegación que el boton atras nativo del android
    /// </summary>
    /// <returns></returns>
    protected override bool OnBackButtonPressed()
    {
        base.OnBackButtonPressed();
        _viewModel.GoBackCommand.Execute(this);
        return true;
    }
}
