using CommunityToolkit.Mvvm.ComponentModel;

namespace AlveNia.Mobile.Extension
{
    /// <summary>
    /// The layout direction of the chosen language; the shell's pages follow it.
    /// </summary>
    public partial class ChangeDirection : ObservableObject
    {
        public static ChangeDirection Instance { get; } = new();

        [ObservableProperty]
        private FlowDirection _flowDirection = FlowDirection.LeftToRight;
    }
}
