// Stands in for the phone's screen: draws the current page, an open popup and an open alert as indented text,
// and finds the element a command names among those drawn.
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using BarcodeScanning;
using Microsoft.Maui.Controls;
using PopupView = CommunityToolkit.Maui.Views.Popup;

namespace Host;

sealed class Screen
{
    // Item views built from a collection's template stay with their item, as a platform recycles them.
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _realized = new();
    readonly StringBuilder _text = new();
    List<Spot> _spots = new();

    record Spot(Element Element, string? Name, string? Text);

    public Screen(Phone phone)
    {
        if (phone.Window.Page is Shell shell)
            Line(0, $"Shell {shell.CurrentState?.Location} \"{shell.CurrentPage?.Title}\"" + (phone.UpArrow() != null ? " [<-]" : ""));
        if (phone.CurrentPage is { } page)
        {
            foreach (var item in page.ToolbarItems)
                Add(item, 0, $"ToolbarItem \"{item.Text}\"{(item.IsEnabled ? "" : " (disabled)")}", item.Text);
            Walk(page, 0);
        }
        foreach (var popup in PopupView.OpenPopups)
        {
            _spots = new();
            Line(0, $"=== Popup {popup.GetType().Name}");
            if (popup.Content != null) Walk(popup.Content, 1);
        }
        foreach (var alert in phone.Alerts)
            Line(0, $"=== Alert \"{alert.Title}\" \"{alert.Message}\"" + (alert.Accept != null ? $" [{alert.Accept}]" : "") + $" [{alert.Cancel}]");
    }

    public override string ToString() => _text.ToString().TrimEnd();

    /// <summary>The drawn element (of the top popup if one is open) of the kind asked, by x:Name or AutomationId, else type name,
    /// else exact text, else text containing the query; else (near) one of the kind beside such a text, as a CheckBox beside
    /// its Label. A trailing #N takes the N-th of several matches.</summary>
    public (Element? Element, string? Note) Find(string query, Func<Element, bool> kind, bool near = true)
    {
        var nth = Regex.Match(query, @"^(.*)#(\d+)$");
        if (nth.Success) query = nth.Groups[1].Value;
        var found = Match(_spots.Where(s => kind(s.Element)).ToList(), query);
        if (found.Count == 0 && near)
            found = Match(_spots, query).Select(s => Near(s.Element, kind)).OfType<Spot>().Distinct().ToList();
        var index = nth.Success ? int.Parse(nth.Groups[2].Value) : 1;
        return found.Count switch
        {
            0 => (null, $"nothing to {(near ? "use" : "tap")} matches \"{query}\""),
            _ when index < 1 || index > found.Count => (null, $"{found.Count} matches for \"{query}\": there is no #{index}"),
            1 => (found[0].Element, null),
            _ => (found[index - 1].Element, nth.Success ? null : $"{found.Count} matches for \"{query}\": took the first (#N takes the N-th)"),
        };
    }

    static List<Spot> Match(List<Spot> spots, string query)
    {
        if (query == "") return spots;
        var found = spots.Where(s => s.Name == query).ToList();
        if (found.Count == 0) found = spots.Where(s => s.Element.GetType().Name == query).ToList();
        if (found.Count == 0) found = spots.Where(s => s.Text?.Trim() == query).ToList();
        if (found.Count == 0) found = spots.Where(s => s.Text?.Contains(query, StringComparison.OrdinalIgnoreCase) == true).ToList();
        if (found.Count == 0) found = spots.Where(s => s.Element is Button { CommandParameter: string p } && p == query).ToList();
        return found;
    }

    Spot? Near(Element element, Func<Element, bool> kind)
    {
        for (var (parent, up) = (element.Parent, 0); parent != null && up < 3; parent = parent.Parent, up++)
            if (_spots.FirstOrDefault(s => kind(s.Element) && IsIn(s.Element, parent)) is { } spot) return spot;
        return null;
    }

    static bool IsIn(Element element, Element ancestor)
    {
        for (var e = element.Parent; e != null; e = e.Parent)
            if (e == ancestor) return true;
        return false;
    }

    void Line(int depth, string line) => _text.Append(' ', depth * 2).AppendLine(line);

    void Add(Element element, int depth, string line, string? text)
    {
        Line(depth, line);
        _spots.Add(new Spot(element, element.StyleId ?? element.AutomationId, text));
    }

    void Walk(Element e, int depth)
    {
        // Hidden elements, BoxViews, IndicatorViews and shapes are left out entirely, though a
        // real screen would draw BoxViews, indicators and shapes.
        if (e is VisualElement { IsVisible: false } or SwipeItem { IsVisible: false } or BoxView or IndicatorView or Microsoft.Maui.Controls.Shapes.Shape)
            return;
        var (what, text) = Describe(e);
        var name = e.StyleId ?? e.AutomationId;
        var tappable = e is View v && v.GestureRecognizers.Any(g => g is TapGestureRecognizer);
        var plain = e.GetType().Namespace == "Microsoft.Maui.Controls" && e is (Layout or ContentView or Border or ScrollView or ContentPresenter or SwipeView or SwipeItemView) and not RefreshView;
        if (what != null || name != null || tappable || !plain)
        {
            var line = new StringBuilder(e.GetType().Name);
            if (name != null) line.Append(" #").Append(name);
            if (what != null) line.Append(' ').Append(what);
            if (tappable) line.Append(" (tap)");
            if (e is VisualElement { IsEnabled: false } && (tappable || e is IButton or InputView or Picker or CheckBox or Switch or ItemsView))
                line.Append(" (disabled)");
            Add(e, depth++, line.ToString(), text);
        }
        switch (e)
        {
            case ItemsView items:
                Items(items, depth);
                break;
            case SwipeView swipe:
                if (swipe.Content != null) Walk(swipe.Content, depth);
                foreach (var item in swipe.LeftItems.Concat(swipe.RightItems).Concat(swipe.TopItems).Concat(swipe.BottomItems).OfType<Element>())
                    Walk(item, depth);
                break;
            case Label:
                break;
            default:
                foreach (var child in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>()) Walk(child, depth);
                break;
        }
    }

    static (string? What, string? Text) Describe(Element e)
    {
        static (string?, string?) Quoted(string? s) => ($"\"{s}\"", s);
        switch (e)
        {
            case Page page: return Quoted(page.Title);
            case Label label: return Quoted(label.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : label.Text);
            case Button button: return ($"\"{button.Text}\"" + (button.CommandParameter is string parameter ? $" ({parameter})" : ""), button.Text);
            case Image image: return (Source(image.Source), null);
            case MenuItem item: return Quoted(item.Text);
            case InputView input:
                // A password entry shows one bullet per character.
                var shown = input is Entry { IsPassword: true } ? new string('•', input.Text?.Length ?? 0) : input.Text;
                return ($"\"{shown}\"" + (input.Placeholder is { } p ? $" placeholder \"{p}\"" : ""), input.Placeholder);
            case CheckBox box: return (box.IsChecked ? "[x]" : "[ ]", null);
            case Switch toggle: return (toggle.IsToggled ? "on" : "off", null);
            case Picker picker:
                var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                return ($"\"{selected}\" title \"{picker.Title}\" {{{string.Join(" | ", picker.Items)}}}", picker.Title);
            case TimePicker time: return ($"{time.Time:hh\\:mm}", null);
            case ActivityIndicator busy: return (busy.IsRunning ? "running" : "stopped", null);
            case ProgressBar progress: return ($"{progress.Progress:P0}", null);
            case CameraView camera: return (camera.CameraEnabled ? "camera on" : "camera off", null);
            case CarouselView carousel: return ($"(slide {carousel.Position + 1} of {Count(carousel)})", null);
            case ItemsView items: return ($"({Count(items)} items)", null);
            default: return (null, null);
        }
    }

    static string? Source(ImageSource? source) => source switch
    {
        null => null,
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        FontImageSource => "icon",
        _ => "image",
    };

    internal static int Count(ItemsView items) => items.ItemsSource?.Cast<object>().Count() ?? 0;

    void Items(ItemsView list, int depth)
    {
        var all = list.ItemsSource?.Cast<object>().ToList() ?? new();
        if (all.Count == 0)
        {
            if (list.EmptyView is Element empty) Walk(empty, depth);
            else if (list.EmptyView != null) Line(depth, $"\"{list.EmptyView}\"");
            return;
        }
        var realized = _realized.GetOrCreateValue(list);
        foreach (var gone in realized.Keys.Except(all).ToList()) realized.Remove(gone);
        // Unlike a platform CollectionView, which creates views only for the items in sight, every
        // item gets a view here; a CarouselView shows only the item at its Position.
        var shown = list is CarouselView carousel ? [all[Math.Clamp(carousel.Position, 0, all.Count - 1)]] : all;
        var selectable = list as SelectableItemsView;
        foreach (var item in shown)
        {
            if (!realized.TryGetValue(item, out var view))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                // Parenting the view to the list lets Near and IsIn find elements inside an item
                // by walking up from them.
                view.Parent = list;
                realized[item] = view;
            }
            var selected = selectable != null && (Equals(selectable.SelectedItem, item) || selectable.SelectedItems?.Contains(item) == true);
            Add(view, depth, $"- item {all.IndexOf(item) + 1}{(selected ? " (selected)" : "")}", null);
            Walk(view, depth + 1);
        }
    }
}
