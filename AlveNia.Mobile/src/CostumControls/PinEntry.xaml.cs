/*
 * Keeps four one-digit entries and the bindable Pin and Text in step by routing every change
 * through SetPin, whether a binding sets a property or the user types. After a digit is typed,
 * focus moves to the next entry.
 */
namespace AlveNia.Mobile.CostumControls;

/// <summary>
/// Four one-digit entries. Pin and Text both hold the digits joined, and typing fills them.
/// </summary>
public partial class PinEntry : ContentView
{
    public static readonly BindableProperty PinProperty =
        BindableProperty.Create(nameof(Pin), typeof(string), typeof(PinEntry), string.Empty, BindingMode.TwoWay, propertyChanged: OnPinChanged);

    /// <summary>
    /// Shares OnPinChanged with Pin, so setting either property updates the other.
    /// </summary>
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(PinEntry), string.Empty, BindingMode.TwoWay, propertyChanged: OnPinChanged);

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(PinEntry), Colors.Gray);

    private readonly Entry[] _digits;
    /// <summary>
    /// Set only while SetPin is writing, so the change callbacks that its writes trigger return
    /// early instead of calling SetPin again.
    /// </summary>
    private bool _updating;

    public PinEntry()
    {
        InitializeComponent();
        _digits = [pin1, pin2, pin3, pin4];
    }

    public string Pin
    {
        get => (string)GetValue(PinProperty);
        set => SetValue(PinProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Color BorderColor
    {
        get => (Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    private static void OnPinChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((PinEntry)bindable).SetPin(newValue as string);
    }

    private void Digit_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_updating)
            return;

        // Joining "1", "", "3" and "" gives "13", which the rewrite then shows as 1, 3 and two
        // empty entries.
        SetPin(string.Concat(_digits.Select(d => d.Text)));

        var next = Array.IndexOf(_digits, sender) + 1;
        // Focus does not move past the last entry or after a deletion.
        if (!string.IsNullOrEmpty(e.NewTextValue) && next < _digits.Length)
            _digits[next].Focus();
    }

    /// <summary>
    /// Keeps the four entries, Pin and Text the same; a longer text (e.g. pasted) is spread over
    /// the entries and cut to four digits.
    /// </summary>
    private void SetPin(string pin)
    {
        if (_updating)
            return;

        pin ??= string.Empty;
        // For example, "123456" becomes "1234".
        if (pin.Length > _digits.Length)
            pin = pin[.._digits.Length];

        // The finally block clears the flag even if a write throws, so later changes are not
        // ignored.
        _updating = true;
        try
        {
            for (var i = 0; i < _digits.Length; i++)
                _digits[i].Text = i < pin.Length ? pin[i].ToString() : string.Empty;
            Pin = pin;
            Text = pin;
        }
        finally
        {
            _updating = false;
        }
    }
}
