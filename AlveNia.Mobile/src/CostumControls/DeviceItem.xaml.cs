/*
 * Exposes one device row's display state to XAML as bindable properties, each CLR property a thin
 * typed wrapper over GetValue and SetValue on its matching static BindableProperty. The class
 * holds no logic and registers no change callbacks, so whatever binds to it supplies every value
 * and the markup reacts through bindings alone. A TwoWay mode lets a value written inside the
 * control flow back to the bound source; OneWay properties only receive values.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Converter;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.CostumControls;

public partial class DeviceItem : ContentView
{
    /// <summary>
    /// InitializeComponent must run first so the elements declared in the paired XAML exist before
    /// any bound value is applied to them.
    /// </summary>
    public DeviceItem()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A plain auto-property rather than a bindable one, so it can't be the target of a binding and
    /// raises no change notification when it is set.
    /// </summary>
    public Thickness TimeOff { get; set; }

    /// <summary>
    /// Defaults to null because its property registers no default value, so consumers must handle a
    /// missing collection until a source binds one.
    /// </summary>
    public ObservableCollection<Timeslot> DeviceData
    {
        // The cast needs the stored value to be an ObservableCollection of Timeslot; a null value
        // passes the cast and is returned as null.
        get => (ObservableCollection<Timeslot>)GetValue(DeviceDataProperty);
        set => SetValue(DeviceDataProperty, value);
    }


    public string DeviceType
    {
        get => (string)GetValue(DeviceTypeProperty);
        set => SetValue(DeviceTypeProperty, value);
    }
    /// <summary>
    /// Registered TwoWay, so the id travels back to the source when it is set inside the control as
    /// well as when it changes outside.
    /// </summary>
    public long DeviceId
    {
        get => (long)GetValue(DeviceIdProperty);
        set => SetValue(DeviceIdProperty, value);
    }
    public string DeviceItemName
    {
        get => (string)GetValue(DeviceItemNameProperty);
        set => SetValue(DeviceItemNameProperty, value);
    }
    /// <summary>
    /// Starts true through its registered default, like the line, device label and duration flags,
    /// so those parts show until a binding turns them off.
    /// </summary>
    public bool IsDevicestatusVisible
    {
        get => (bool)GetValue(IsDevicestatusVisibleProperty);
        set => SetValue(IsDevicestatusVisibleProperty, value);
    }
    public bool IsLineVisible
    {
        get => (bool)GetValue(IsLineVisibleProperty);
        set => SetValue(IsLineVisibleProperty, value);
    }
    public bool IsDeviceLabelVisible
    {
        get => (bool)GetValue(IsDeviceLabelVisibleProperty);
        set => SetValue(IsDeviceLabelVisibleProperty, value);
    }
    public bool IsDurationVisible
    {
        get => (bool)GetValue(IsDurationVisibleProperty);
        set => SetValue(IsDurationVisibleProperty, value);
    }
    
    /// <summary>
    /// Unlike the other visibility flags, this one starts false, so the plus button stays hidden
    /// unless a binding sets it.
    /// </summary>
    public bool IsPlusBtnVisible
    {
        get => (bool)GetValue(IsPlusBtnVisibleProperty);
        set => SetValue(IsPlusBtnVisibleProperty, value);
    }
    /// <summary>
    /// Starts at default(UpdateStatuses), the enum's zero value, until a binding supplies another
    /// status.
    /// </summary>
    public UpdateStatuses UpdateStatus
    {
        get => (UpdateStatuses)GetValue(UpdateStatusProperty);
        set => SetValue(UpdateStatusProperty, value);
    }
    /// <summary>
    /// Starts at 12, against 14 for DeviceLabelSize, so an unbound duration label is drawn smaller
    /// than the device name.
    /// </summary>
    public int DurationLabelSize
    {
        get => (int)GetValue(DurationLabelSizeProperty);
        set => SetValue(DurationLabelSizeProperty, value);
    }
    public int DeviceLabelSize
    {
        get => (int)GetValue(DeviceLabelSizeProperty);
        set => SetValue(DeviceLabelSizeProperty, value);
    }
    
    /// <summary>
    /// Nullable, so a binding can pass null as well as any byte from 0 to 255, and null is the
    /// starting value.
    /// </summary>
    public byte? BatteryLevel
    {
        get => (byte?)GetValue(BatteryLevelProperty);
        set => SetValue(BatteryLevelProperty, value);
    }
    public bool ShowBatteryLevel
    {
        get => (bool)GetValue(ShowBatteryLevelProperty);
        set => SetValue(ShowBatteryLevelProperty, value);
    }
    
    /// <summary>
    /// IsConnectedProperty names no binding mode, so it takes the OneWay default of
    /// BindableProperty.Create.
    /// </summary>
    public bool IsConnected
    {
        get => (bool)GetValue(IsConnectedProperty);
        set => SetValue(IsConnectedProperty, value);
    }
    /// <summary>
    /// Like BatteryLevel, a nullable byte that can be null as well as a value from 0 to 255.
    /// </summary>
    public byte? Signal
    {
        get => (byte?)GetValue(SignalProperty);
        set => SetValue(SignalProperty, value);
    }
    public bool ShowSignalLevel
    {
        get => (bool)GetValue(ShowSignalLevelProperty);
        set => SetValue(ShowSignalLevelProperty, value);
    }
    
    /// <summary>
    /// Registered without a default value, so it reads as the enum's zero value until a binding
    /// sets it.
    /// </summary>
    public ActuatorPositions ActuatorPosition
    {
        get => (ActuatorPositions)GetValue(ActuatorPositionProperty);
        set => SetValue(ActuatorPositionProperty, value);
    }
    /// <summary>
    /// Stays null until bound, so the control can't start any details action before a command is
    /// supplied.
    /// </summary>
    public ICommand ViewDeviceDetails
    {
        get => (ICommand)GetValue(ViewDeviceDetailsProperty);
        set => SetValue(ViewDeviceDetailsProperty, value);
    }
    public ICommand AddNewDevice
    {
        get => (ICommand)GetValue(AddNewDeviceProperty);
        set => SetValue(AddNewDeviceProperty, value);
    }
    
    /// <summary>
    /// OneWay like the other command properties: the control uses the bound command and never
    /// writes one back.
    /// </summary>
    public ICommand NewDuration
    {
        get => (ICommand)GetValue(NewDurationProperty);
        set => SetValue(NewDurationProperty, value);
    }
    
    /// <summary>
    /// Starts false from its registered default(bool).
    /// </summary>
    public bool HasUpstreamLink
    {
        get => (bool)GetValue(HasUpstreamLinkProperty);
        set => SetValue(HasUpstreamLinkProperty, value);
    }
    
    /// <summary>
    /// Returns null until bound, because its registered default is default(TimeslotViewModel).
    /// </summary>
    public TimeslotViewModel NextActiveTimeslot
    {
        get => (TimeslotViewModel)GetValue(NextActiveTimeslotProperty);
        set => SetValue(NextActiveTimeslotProperty, value);
    }
    
    /// <summary>
    /// Shares the ActuatorPositions enum with ActuatorPosition and FlowState, and each starts at
    /// that enum's zero value.
    /// </summary>
    public ActuatorPositions LinkedPumpState
    {
        get => (ActuatorPositions)GetValue(LinkedPumpStateProperty);
        set => SetValue(LinkedPumpStateProperty, value);
    }

    public ActuatorPositions FlowState
    {
        get => (ActuatorPositions)GetValue(FlowStateProperty);
        set => SetValue(FlowStateProperty, value);
    }
    
    /// <summary>
    /// The registered name must match the CLR property name, which nameof keeps in step when either
    /// one is renamed.
    /// </summary>
    public static readonly BindableProperty DeviceDataProperty =
        BindableProperty.Create(
            nameof(DeviceData),
            typeof(ObservableCollection<Timeslot>),
            typeof(DeviceItem),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// TwoWay by default, so a binding that states no mode still writes the device type back to its
    /// source.
    /// </summary>
    public static readonly BindableProperty DeviceTypeProperty =
        BindableProperty.Create(nameof(DeviceType), typeof(string), typeof(DeviceItem), defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty DeviceIdProperty =
        BindableProperty.Create(nameof(DeviceId), typeof(long), typeof(DeviceItem), defaultBindingMode: BindingMode.TwoWay);
    /// <summary>
    /// Starts as an empty string instead of null, so an unbound name reads as "".
    /// </summary>
    public static readonly BindableProperty DeviceItemNameProperty =
        BindableProperty.Create(nameof(DeviceItemName), typeof(string), typeof(DeviceItem), "", propertyChanged: null, defaultBindingMode: BindingMode.OneWay );

    public static readonly BindableProperty IsDevicestatusVisibleProperty =
        BindableProperty.Create(nameof(IsDevicestatusVisible), typeof(bool), typeof(DeviceItem), true, propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    public static readonly BindableProperty IsLineVisibleProperty =
        BindableProperty.Create(nameof(IsLineVisible), typeof(bool), typeof(DeviceItem), true, propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    public static readonly BindableProperty IsDeviceLabelVisibleProperty =
        BindableProperty.Create(nameof(IsDeviceLabelVisible), typeof(bool), typeof(DeviceItem), true, propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    public static readonly BindableProperty IsDurationVisibleProperty =
        BindableProperty.Create(nameof(IsDurationVisible), typeof(bool), typeof(DeviceItem), true, propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    public static readonly BindableProperty IsPlusBtnVisibleProperty =
        BindableProperty.Create(nameof(IsPlusBtnVisible), typeof(bool), typeof(DeviceItem), false, propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    public static readonly BindableProperty UpdateStatusProperty =
        BindableProperty.Create(nameof(UpdateStatus), typeof(UpdateStatuses), typeof(DeviceItem), default(UpdateStatuses), propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    /// <summary>
    /// The default is a boxed int, so a later value must also be an int for the getter's unboxing
    /// cast to succeed.
    /// </summary>
    public static readonly BindableProperty DurationLabelSizeProperty =
        BindableProperty.Create(nameof(DurationLabelSize), typeof(int), typeof(DeviceItem), 12, propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    public static readonly BindableProperty DeviceLabelSizeProperty =
        BindableProperty.Create(nameof(DeviceLabelSize), typeof(int), typeof(DeviceItem), 14, propertyChanged: null, defaultBindingMode: BindingMode.OneWay );
    
    /// <summary>
    /// BatteryLevel, ShowBatteryLevel, Signal and ShowSignalLevel are all TwoWay, so a value set on
    /// the control also reaches their sources.
    /// </summary>
    public static readonly BindableProperty BatteryLevelProperty =
        BindableProperty.Create(nameof(BatteryLevel), typeof(byte?), typeof(DeviceItem), defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty ShowBatteryLevelProperty =
        BindableProperty.Create(nameof(ShowBatteryLevel), typeof(bool), typeof(DeviceItem), defaultBindingMode: BindingMode.TwoWay);
    /// <summary>
    /// Passes neither a default value nor a mode, so it relies on the defaults of
    /// BindableProperty.Create.
    /// </summary>
    public static readonly BindableProperty IsConnectedProperty =
        BindableProperty.Create(nameof(IsConnected), typeof(bool), typeof(DeviceItem));
    public static readonly BindableProperty SignalProperty =
        BindableProperty.Create(nameof(Signal), typeof(byte?), typeof(DeviceItem), defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty ShowSignalLevelProperty =
        BindableProperty.Create(nameof(ShowSignalLevel), typeof(bool), typeof(DeviceItem), defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty ActuatorPositionProperty =
        BindableProperty.Create(nameof(ActuatorPosition), typeof(ActuatorPositions), typeof(DeviceItem), defaultBindingMode: BindingMode.TwoWay);
    /// <summary>
    /// Passes the default value and the binding mode by position, so their order must stay
    /// defaultValue then defaultBindingMode.
    /// </summary>
    public static readonly BindableProperty ViewDeviceDetailsProperty =
        BindableProperty.Create(nameof(ViewDeviceDetails), typeof(ICommand), typeof(DeviceItem), null, BindingMode.OneWay );
    
    public static readonly BindableProperty NewDurationProperty =
        BindableProperty.Create(nameof(NewDuration), typeof(ICommand), typeof(DeviceItem), null, BindingMode.OneWay );

    // The "add device" command of the legacy SchedulePage.
    public static readonly BindableProperty AddNewDeviceProperty =
        BindableProperty.Create(nameof(AddNewDevice), typeof(ICommand), typeof(DeviceItem), null, BindingMode.OneWay );
    
    /// <summary>
    /// OneWay, so the link flag is only read from the source and never pushed back.
    /// </summary>
    public static readonly BindableProperty HasUpstreamLinkProperty =
        BindableProperty.Create(nameof(HasUpstreamLink), typeof(bool), typeof(DeviceItem), default(bool), propertyChanged: null, defaultBindingMode: BindingMode.OneWay );

    /// <summary>
    /// Typed to TimeslotViewModel, while DeviceData holds Timeslot items, so the two properties
    /// take values of different types.
    /// </summary>
    public static readonly BindableProperty NextActiveTimeslotProperty =
        BindableProperty.Create(nameof(NextActiveTimeslot), typeof(TimeslotViewModel), typeof(DeviceItem), default(TimeslotViewModel), propertyChanged: null, defaultBindingMode: BindingMode.OneWay );

    /// <summary>
    /// TwoWay, so a pump state set inside the control flows back to the bound source.
    /// </summary>
    public static readonly BindableProperty LinkedPumpStateProperty =
        BindableProperty.Create(nameof(LinkedPumpState), typeof(ActuatorPositions), typeof(DeviceItem), default(ActuatorPositions), propertyChanged: null, defaultBindingMode: BindingMode.TwoWay );

    /// <summary>
    /// TwoWay and starting at the enum's zero value, the same as LinkedPumpState.
    /// </summary>
    public static readonly BindableProperty FlowStateProperty =
        BindableProperty.Create(nameof(FlowState), typeof(ActuatorPositions), typeof(DeviceItem), default(ActuatorPositions), propertyChanged: null, defaultBindingMode: BindingMode.TwoWay );
}
