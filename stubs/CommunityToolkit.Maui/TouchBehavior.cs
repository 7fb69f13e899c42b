// Stands in for CommunityToolkit.Maui's TouchBehavior: it keeps its settings and animates nothing (there is no screen).
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors;

public class TouchBehavior : Behavior<VisualElement>
{
    public int DefaultAnimationDuration { get; set; }

    public Easing? PressedAnimationEasing { get; set; }

    public Color? PressedBackgroundColor { get; set; }

    public double PressedOpacity { get; set; } = 1;
}
