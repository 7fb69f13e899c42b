/*
 * Backs the onboarding screen. The constructor fills three slides from localized titles and
 * descriptions, all using the "logo" image. The commands navigate to registration or connection,
 * or back to the language page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel
{
    public partial class WelcomePageViewModel : ObservableObject
    {
        /// <summary>
        /// The slides are added in the constructor; the settable property lets a caller replace the
        /// whole collection.
        /// </summary>
        public ObservableCollection<WelcomePageSlide> Slides { get; set; } = new ObservableCollection<WelcomePageSlide>();

        private readonly IShellService _shellService;

        public static string ViewName { get; set; }

        public WelcomePageViewModel(IShellService shellService)
        {
            _shellService = shellService;

            Slides.Add(new WelcomePageSlide { Title = AppResources.SlideTitle1, Image = "logo", Description = AppResources.SlideDesc1 });
            Slides.Add(new WelcomePageSlide { Title = AppResources.SlideTitle2, Image = "logo", Description = AppResources.SlideDesc2 });
            Slides.Add(new WelcomePageSlide { Title = AppResources.SlideTitle3, Image = "logo", Description = AppResources.SlideDesc3 });
        }

        [RelayCommand]
        public async Task GoToRegisterPage()
        {
            await _shellService.GoToAsync("RegisterPage");
        }


        [RelayCommand]
        public async Task GoToConnectionPage()
        {
            await _shellService.GoToAsync("ConnectionPage");
        }

        [RelayCommand]
        public async Task GoBack()
        {
            // The "///" prefix makes this an absolute Shell route, so the language page replaces
            // the current navigation stack instead of being pushed onto it.
            await _shellService.GoToAsync("///LanguagePage");
        }


    }
}
