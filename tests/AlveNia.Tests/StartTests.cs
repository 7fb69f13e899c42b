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

    [Fact]
    public void A_script_chooses_english_and_reaches_the_welcome_page()
    {
        var output = new StringWriter();
        using var phone = TestPhone.Start(output: output);

        phone.Repl(new StringReader("show\ntap English\nquit\n"), echo: true);

        var text = output.ToString();
        Assert.Contains("\"مرحباً\" (Arabic)", text);
        Assert.Contains("\"Bienvenue\" (French)", text);
        phone.Page<WelcomePage>();
    }
}
