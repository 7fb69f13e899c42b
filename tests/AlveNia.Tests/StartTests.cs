/*
 * Starts the app in a new data folder and checks that it opens on the language page, with its view
 * model and no errors.
 */
using AlveNia.Mobile.ViewModel;
using AlveNia.Mobile.Views;

namespace AlveNia.Tests;

[Collection(BackendCollection.Name)]
public class StartTests
{
    [Fact]
    public void The_app_starts_on_the_language_page_with_its_view_model()
    {
        using var phone = TestPhone.Start();

        Assert.IsType<LanguagePageViewModel>(phone.Page<LanguagePage>().BindingContext);
        Assert.Empty(phone.Errors);
    }
}
