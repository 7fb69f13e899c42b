using AlveNia.Mobile.Converter;
using AlveNia.Mobile.Extension;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views {
    public partial class ProjectDevicesView : ContentPage, ISharedView {

        #region Constructors

        public ProjectDevicesView () {
            InitializeComponent ();
        }

        #endregion

    }
}
