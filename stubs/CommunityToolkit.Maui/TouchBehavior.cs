// Stands in for CommunityToolkit.Maui's TouchBehavior: it keeps its settings and animates nothing (there is no screen).
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors;

public class TouchBehavior : Behavior<VisualElement>
{
    public int DefaultAnimationDuration { get; set; }

    [TypeConverter(typeof(EasingConverter))]
    public Easing? PressedAnimationEasing { get; set; }

    public Color? PressedBackgroundColor { get; set; }

    public double PressedOpacity { get; set; } = 1;

    /// <summary>
    /// XamlC's built-in converter for Easing (MAUI 10.0.100) looks for the type in Microsoft.Maui.Controls,
    /// where it no longer lives, and fails the build on PressedAnimationEasing="CubicIn". A converter of
    /// its own makes XamlC convert the string at run time with MAUI's converter instead.
    /// </summary>
    public sealed class EasingConverter : Microsoft.Maui.Converters.EasingTypeConverter
    {
    }
}
