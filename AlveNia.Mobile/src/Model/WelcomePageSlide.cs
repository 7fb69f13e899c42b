/*
 * Text data for one welcome-page slide: title, image reference and description.
 */
namespace AlveNia.Mobile.Model
{
    public class WelcomePageSlide
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public string Description { get; set; }
    }
}
