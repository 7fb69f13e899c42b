/*
 * A reusable view that exposes two text values and two commands as bindable properties, so pages
 * can set or bind the label and action for each of its two buttons.
 */
namespace AlveNia.Mobile.CostumControls;

public partial class DoubleButton : ContentView
{
	public DoubleButton()
	{
		// Loads the view's XAML-declared content.
		InitializeComponent();
	}

  

    /// <summary>
    /// Defaults to an empty string and binds two-way unless a binding says otherwise, so changes to
    /// the value flow back to the source.
    /// </summary>
    public static readonly BindableProperty btn1TextProperty =
     BindableProperty.Create("btn1Text", typeof(string), typeof(DoubleButton), string.Empty, BindingMode.TwoWay);
    public string btn1Text
    {
        // The property reads and writes the bindable store, so code and bindings share one value.
        get { return (string)GetValue(btn1TextProperty); }
        set { SetValue(btn1TextProperty, value); }
    }

    public static readonly BindableProperty btn2TextProperty = 
    BindableProperty.Create("btn2Text", typeof(string), typeof(DoubleButton), string.Empty, BindingMode.TwoWay);
    public string btn2Text
    {
        get { return (string)GetValue(btn2TextProperty); }
        set { SetValue(btn2TextProperty, value); }
    }
    /// <summary>
    /// No default value is given, so the command stays null until it is set or bound.
    /// </summary>
    public static readonly BindableProperty btn1CommandProperty =
    BindableProperty.Create("btn1Command", typeof(System.Windows.Input.ICommand), typeof(DoubleButton));
    public System.Windows.Input.ICommand btn1Command
    {
        get { return (System.Windows.Input.ICommand)GetValue(btn1CommandProperty); }
        set { SetValue(btn1CommandProperty, value); }
    }
    public static readonly BindableProperty btn2CommandProperty =
    BindableProperty.Create("btn2Command", typeof(System.Windows.Input.ICommand), typeof(DoubleButton));
    public System.Windows.Input.ICommand btn2Command
    {
        get { return (System.Windows.Input.ICommand)GetValue(btn2CommandProperty); }
        set { SetValue(btn2CommandProperty, value); }
    }
}
