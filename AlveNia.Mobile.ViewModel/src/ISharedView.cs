namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// An Interface for SharedViewModel
/// We need this interface so we can communicate with the ContentPages which implements this interface
/// </summary>
public interface ISharedView
{
    void DestroyBindings();
}
