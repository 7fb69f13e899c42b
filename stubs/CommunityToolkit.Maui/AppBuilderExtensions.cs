// Stands in for the start-up calls and namespaces of CommunityToolkit.Maui and CommunityToolkit.Maui.Markup.
using Microsoft.Maui.Hosting;

[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Markup
{
    public static class MarkupAppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkitMarkup(this MauiAppBuilder builder) => builder;
    }
}

// The app imports these namespaces without using anything from them.
namespace CommunityToolkit.Maui.Extensions
{
    static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    static class NamespaceMarker { }
}
