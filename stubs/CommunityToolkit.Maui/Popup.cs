// Stands in for CommunityToolkit.Maui's Popup (v1 API); with no screen, an open popup is only listed in OpenPopups.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views;

[ContentProperty(nameof(Content))]
public class Popup : Element
{
    static readonly List<Popup> _open = new();

    public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup), propertyChanged: OnContentChanged);

    TaskCompletionSource<object?>? _result;

    public View? Content
    {
        get => (View?)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    /// <summary>The open popups, the top one last.</summary>
    public static IReadOnlyList<Popup> OpenPopups
    {
        get { lock (_open) return _open.ToArray(); }
    }

    public static Popup? Current
    {
        get { lock (_open) return _open.LastOrDefault(); }
    }

    /// <summary>Raised after a popup opened or closed; the sender is that popup.</summary>
    public static event EventHandler? OpenPopupsChanged;

    public void Close(object? result = null)
    {
        lock (_open)
            if (!_open.Remove(this)) return;
        OpenPopupsChanged?.Invoke(this, EventArgs.Empty);
        _result?.TrySetResult(result);
    }

    internal Task<object?> Open(Page page)
    {
        // As the toolkit does, the popup belongs to the page shown, so it inherits its BindingContext.
        Parent = (page as Shell)?.CurrentPage ?? page;
        _result = new TaskCompletionSource<object?>();
        lock (_open) _open.Add(this);
        OpenPopupsChanged?.Invoke(this, EventArgs.Empty);
        return _result.Task;
    }

    static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var popup = (Popup)bindable;
        if (oldValue is View old) popup.RemoveLogicalChild(old);
        if (newValue is View content) popup.AddLogicalChild(content);
    }
}

public static class PopupExtensions
{
    public static void ShowPopup(this Page page, Popup popup) => popup.Open(page);

    /// <summary>Completes with the result given to <see cref="Popup.Close"/>.</summary>
    public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Open(page);
}
