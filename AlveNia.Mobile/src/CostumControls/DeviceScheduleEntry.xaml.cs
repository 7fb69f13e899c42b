/*
 * Backs a reusable MAUI view for one schedule time slot by exposing its times, weekday flags,
 * progress, error and styling values as bindable properties. The static constructor registers
 * every property once per type, and the instance properties read and write those registrations
 * through GetValue and SetValue. Some of the registrations share one change callback, which
 * recomputes the control's opacity from Enabled alone. The values are stored here for bindings to
 * read; this class never derives one value from another, for example EndTime from StartTime and
 * Duration.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using System.Runtime.CompilerServices;

namespace AlveNia.Mobile.CostumControls
{
    /// <summary>
    /// Represents a time slot for schedular window
    /// </summary>
    public partial class DeviceScheduleEntry : ContentView
    {
        /// <summary>
        /// Declared without initializers because they are assigned in the static constructor, which
        /// the runtime runs before any instance exists or any static member is used, so the fields
        /// are set before the accessors below call GetValue or SetValue.
        /// </summary>
        public static readonly BindableProperty
            TimeslotBackGroundProperty, StartTimeProperty, ErrorMessageTextProperty, IsErrorMessageTextVisibleProperty,
            IsExpandedProperty, DurationProperty, EndTimeProperty, EnabledProperty,
            DeleteItemCommandProperty, SundayActiveProperty, SundaySelectedProperty, MondayActiveProperty,
            MondaySelectedProperty, TuesdayActiveProperty, TuesdaySelectedProperty, WednesdayActiveProperty,
            WednesdaySelectedProperty, ThursdayActiveProperty, ThursdaySelectedProperty, FridayActiveProperty,
            FridaySelectedProperty, SaturdayActiveProperty, SaturdaySelectedProperty, ExpiredProperty,
            IsProgressActiveProperty, ProgressValueProperty, ProgressElapsedTimeProperty, ProgressRemainingTimeProperty,
            NextExecutionDateTextProperty, IsAutomaticProperty, TimeSlotNameProperty, ProgressColorProperty,
            IsFertilizerProperty, UpstreamDeviceProperty, NextExecutionDayColorProperty;

        /// <summary>
        /// Instance construction relies on the static constructor having already filled the
        /// property fields.
        /// </summary>
        public DeviceScheduleEntry()
        {
            // Builds the child view tree from the XAML half of this partial class; a binding set
            // in that markup can raise a change callback once the property is set.
            InitializeComponent();
        }

        /// <summary>
        /// Each accessor below stores its value in the bindable-property store rather than a
        /// backing field, so a set from code and an update from a binding end up in the same place
        /// and raise the same change callback.
        /// </summary>
        public Color TimeslotBackGround { get => (Color)GetValue(TimeslotBackGroundProperty); set => SetValue(TimeslotBackGroundProperty, value); }
        public TimeSpan StartTime { get => (TimeSpan)GetValue(StartTimeProperty); set => SetValue(StartTimeProperty, value); }
        public string ErrorMessageText { get => (string)GetValue(ErrorMessageTextProperty); set => SetValue(ErrorMessageTextProperty, value); }
        public bool IsErrorMessageTextVisible { get => (bool)GetValue(IsErrorMessageTextVisibleProperty); set => SetValue(IsErrorMessageTextVisibleProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public TimeSpan Duration { get => (TimeSpan)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }
        public TimeSpan EndTime { get => (TimeSpan)GetValue(EndTimeProperty); set => SetValue(EndTimeProperty, value); }
        public bool Enabled { get => (bool)GetValue(EnabledProperty); set => SetValue(EnabledProperty, value); }
        /// <summary>
        /// The command is only stored here; no code in this class executes it.
        /// </summary>
        public System.Windows.Input.ICommand DeleteItemCommand { get => (System.Windows.Input.ICommand)GetValue(DeleteItemCommandProperty); set => SetValue(DeleteItemCommandProperty, value); }
        /// <summary>
        /// For each weekday there is an Active flag, registered OneWay, and a Selected flag,
        /// registered TwoWay with the opacity callback.
        /// </summary>
        public bool SundayActive { get => (bool)GetValue(SundayActiveProperty); set => SetValue(SundayActiveProperty, value); }
        public bool SundaySelected { get => (bool)GetValue(SundaySelectedProperty); set => SetValue(SundaySelectedProperty, value); }
        public bool MondayActive { get => (bool)GetValue(MondayActiveProperty); set => SetValue(MondayActiveProperty, value); }
        public bool MondaySelected { get => (bool)GetValue(MondaySelectedProperty); set => SetValue(MondaySelectedProperty, value); }
        public bool TuesdayActive { get => (bool)GetValue(TuesdayActiveProperty); set => SetValue(TuesdayActiveProperty, value); }
        public bool TuesdaySelected { get => (bool)GetValue(TuesdaySelectedProperty); set => SetValue(TuesdaySelectedProperty, value); }
        public bool WednesdayActive { get => (bool)GetValue(WednesdayActiveProperty); set => SetValue(WednesdayActiveProperty, value); }
        public bool WednesdaySelected { get => (bool)GetValue(WednesdaySelectedProperty); set => SetValue(WednesdaySelectedProperty, value); }
        public bool ThursdayActive { get => (bool)GetValue(ThursdayActiveProperty); set => SetValue(ThursdayActiveProperty, value); }
        public bool ThursdaySelected { get => (bool)GetValue(ThursdaySelectedProperty); set => SetValue(ThursdaySelectedProperty, value); }
        public bool FridayActive { get => (bool)GetValue(FridayActiveProperty); set => SetValue(FridayActiveProperty, value); }
        public bool FridaySelected { get => (bool)GetValue(FridaySelectedProperty); set => SetValue(FridaySelectedProperty, value); }
        public bool SaturdayActive { get => (bool)GetValue(SaturdayActiveProperty); set => SetValue(SaturdayActiveProperty, value); }
        public bool SaturdaySelected { get => (bool)GetValue(SaturdaySelectedProperty); set => SetValue(SaturdaySelectedProperty, value); }
        public bool Expired { get => (bool)GetValue(ExpiredProperty); set => SetValue(ExpiredProperty, value); }
        public bool IsProgressActive { get => (bool)GetValue(IsProgressActiveProperty); set => SetValue(IsProgressActiveProperty, value); }
        /// <summary>
        /// Only stored; this class does not clamp it or compute it from the elapsed and remaining
        /// texts.
        /// </summary>
        public double ProgressValue { get => (double)GetValue(ProgressValueProperty); set => SetValue(ProgressValueProperty, value); }
        public string ProgressElapsedTime { get => (string)GetValue(ProgressElapsedTimeProperty); set => SetValue(ProgressElapsedTimeProperty, value); }
        public string ProgressRemainingTime { get => (string)GetValue(ProgressRemainingTimeProperty); set => SetValue(ProgressRemainingTimeProperty, value); }
        public string NextExecutionDateText { get => (string)GetValue(NextExecutionDateTextProperty); set => SetValue(NextExecutionDateTextProperty, value); }
        public bool IsAutomatic { get => (bool)GetValue(IsAutomaticProperty); set => SetValue(IsAutomaticProperty, value); }
        public string TimeSlotName { get => (string)GetValue(TimeSlotNameProperty); set => SetValue(TimeSlotNameProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
        public bool IsFertilizer { get => (bool)GetValue(IsFertilizerProperty); set => SetValue(IsFertilizerProperty, value); }
        /// <summary>
        /// Registered with no change callback, so setting it has no effect beyond the stored value.
        /// </summary>
        public bool UpstreamDevice { get => (bool)GetValue(UpstreamDeviceProperty); set => SetValue(UpstreamDeviceProperty, value); }
        public Color NextExecutionDayColor { get => (Color)GetValue(NextExecutionDayColorProperty); set => SetValue(NextExecutionDayColorProperty, value); }

        /// <summary>
        /// A disabled timeslot is shown dimmed.
        /// </summary>
        static void OnSchedulePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // This callback is only passed to properties registered with DeviceScheduleEntry as
            // their declaring type, and the cast depends on the bindable being this control.
            var entry = (DeviceScheduleEntry)bindable;
            // The old and new values are ignored and Enabled is read fresh, so a change to any
            // property that registers this callback gives the same opacity. Example: with Enabled
            // false, changing StartTime sets Opacity to 0.5; setting Enabled back to true sets it
            // to 1.
            entry.Opacity = entry.Enabled ? 1 : 0.5;
        }

        /// <summary>
        /// Creates one registration per property. Each passes the property's own name via nameof,
        /// the value type, this class as declaring type and a default value. The TwoWay entries
        /// also let changes made on the control flow back to a bound source.
        /// </summary>
        static DeviceScheduleEntry()
        {
            // The background is one of the properties that trigger the shared opacity
            // recalculation.
            TimeslotBackGroundProperty = BindableProperty.Create(nameof(TimeslotBackGround), typeof(Color), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            StartTimeProperty = BindableProperty.Create(nameof(StartTime), typeof(TimeSpan), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            // Registrations without a propertyChanged argument only hold a value; changing them
            // runs no code in this class.
            ErrorMessageTextProperty = BindableProperty.Create(nameof(ErrorMessageText), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            IsErrorMessageTextVisibleProperty = BindableProperty.Create(nameof(IsErrorMessageTextVisible), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            DurationProperty = BindableProperty.Create(nameof(Duration), typeof(TimeSpan), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            EndTimeProperty = BindableProperty.Create(nameof(EndTime), typeof(TimeSpan), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            // Enabled defaults to true, so until it is set to false the opacity callback computes
            // 1. It is the only input that callback reads.
            EnabledProperty = BindableProperty.Create(nameof(Enabled), typeof(bool), typeof(DeviceScheduleEntry), true, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            // A command would normally be set once from a binding source, yet it is registered
            // TwoWay like the value properties.
            DeleteItemCommandProperty = BindableProperty.Create(nameof(DeleteItemCommand), typeof(System.Windows.Input.ICommand), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);

            // Active flags are OneWay, so values flow from a binding source into the control only.
            // They have no change callback.
            SundayActiveProperty = BindableProperty.Create(nameof(SundayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWay);
            // Selected flags are TwoWay, so a change made on the control is pushed back to its
            // binding source. Each change also reruns the opacity callback.
            SundaySelectedProperty = BindableProperty.Create(nameof(SundaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            MondayActiveProperty = BindableProperty.Create(nameof(MondayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWay);
            MondaySelectedProperty = BindableProperty.Create(nameof(MondaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            TuesdayActiveProperty = BindableProperty.Create(nameof(TuesdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWay);
            TuesdaySelectedProperty = BindableProperty.Create(nameof(TuesdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            WednesdayActiveProperty = BindableProperty.Create(nameof(WednesdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWay);
            WednesdaySelectedProperty = BindableProperty.Create(nameof(WednesdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            ThursdayActiveProperty = BindableProperty.Create(nameof(ThursdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWay);
            ThursdaySelectedProperty = BindableProperty.Create(nameof(ThursdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            FridayActiveProperty = BindableProperty.Create(nameof(FridayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWay);
            FridaySelectedProperty = BindableProperty.Create(nameof(FridaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            SaturdayActiveProperty = BindableProperty.Create(nameof(SaturdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWay);
            SaturdaySelectedProperty = BindableProperty.Create(nameof(SaturdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);

            // Expired defaults to true, unlike the other boolean flags, which are given null as
            // their default. A change to it reruns the opacity callback.
            ExpiredProperty = BindableProperty.Create(nameof(Expired), typeof(bool), typeof(DeviceScheduleEntry), true, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            // The progress values are plain stored values with no callback.
            IsProgressActiveProperty = BindableProperty.Create(nameof(IsProgressActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressValueProperty = BindableProperty.Create(nameof(ProgressValue), typeof(double), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressElapsedTimeProperty = BindableProperty.Create(nameof(ProgressElapsedTime), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressRemainingTimeProperty = BindableProperty.Create(nameof(ProgressRemainingTime), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            NextExecutionDateTextProperty = BindableProperty.Create(nameof(NextExecutionDateText), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            // IsAutomatic and IsFertilizer also rerun the opacity callback, although that callback
            // does not read either of them.
            IsAutomaticProperty = BindableProperty.Create(nameof(IsAutomatic), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            TimeSlotNameProperty = BindableProperty.Create(nameof(TimeSlotName), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            IsFertilizerProperty = BindableProperty.Create(nameof(IsFertilizer), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            UpstreamDeviceProperty = BindableProperty.Create(nameof(UpstreamDevice), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            // The last registration; the static constructor must assign every declared field.
            NextExecutionDayColorProperty = BindableProperty.Create(nameof(NextExecutionDayColor), typeof(Color), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
        }
    }
}
