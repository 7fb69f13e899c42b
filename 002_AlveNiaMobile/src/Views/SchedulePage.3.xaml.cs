using Microsoft.Maui.Controls;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views
{
    public partial class SchedulePage : ContentPage
    {
        /// <summary>
        /// View model comes from the caller, typically dependency injection, not created here.
        /// </summary>
        public SchedulePage(ScheduleViewModel viewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent so bindings in the loaded markup resolve.
            BindingContext = viewModel;
        }
    }
}
