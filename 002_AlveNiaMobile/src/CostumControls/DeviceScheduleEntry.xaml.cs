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
        static DeviceScheduleEntry()
        {
            TimeslotBackGroundProperty = BindableProperty.Create(nameof(TimeslotBackGround), typeof(Color), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            StartTimeProperty = BindableProperty.Create(nameof(StartTime), typeof(TimeSpan), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            ErrorMessageTextProperty = BindableProperty.Create(nameof(ErrorMessageText), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            IsErrorMessageTextVisibleProperty = BindableProperty.Create(nameof(IsErrorMessageTextVisible), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            DurationProperty = BindableProperty.Create(nameof(Duration), typeof(TimeSpan), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            EndTimeProperty = BindableProperty.Create(nameof(EndTime), typeof(TimeSpan), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            EnabledProperty = BindableProperty.Create(nameof(Enabled), typeof(bool), typeof(DeviceScheduleEntry), true, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            DeleteItemCommandProperty = BindableProperty.Create(nameof(DeleteItemCommand), typeof(System.Windows.Input.ICommand), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);

            SundayActiveProperty = BindableProperty.Create(nameof(SundayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource);
            SundaySelectedProperty = BindableProperty.Create(nameof(SundaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource, propertyChanged: OnSchedulePropertyChanged);
            MondayActiveProperty = BindableProperty.Create(nameof(MondayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource);
            MondaySelectedProperty = BindableProperty.Create(nameof(MondaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource, propertyChanged: OnSchedulePropertyChanged);
            TuesdayActiveProperty = BindableProperty.Create(nameof(TuesdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource);
            TuesdaySelectedProperty = BindableProperty.Create(nameof(TuesdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource, propertyChanged: OnSchedulePropertyChanged);
            WednesdayActiveProperty = BindableProperty.Create(nameof(WednesdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource);
            WednesdaySelectedProperty = BindableProperty.Create(nameof(WednesdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource, propertyChanged: OnSchedulePropertyChanged);
            ThursdayActiveProperty = BindableProperty.Create(nameof(ThursdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource);
            ThursdaySelectedProperty = BindableProperty.Create(nameof(ThursdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource, propertyChanged: OnSchedulePropertyChanged);
            FridayActiveProperty = BindableProperty.Create(nameof(FridayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource);
            FridaySelectedProperty = BindableProperty.Create(nameof(FridaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource, propertyChanged: OnSchedulePropertyChanged);
            SaturdayActiveProperty = BindableProperty.Create(nameof(SaturdayActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource);
            SaturdaySelectedProperty = BindableProperty.Create(nameof(SaturdaySelected), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.OneWayToSource, propertyChanged: OnSchedulePropertyChanged);

            ExpiredProperty = BindableProperty.Create(nameof(Expired), typeof(bool), typeof(DeviceScheduleEntry), true, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            IsProgressActiveProperty = BindableProperty.Create(nameof(IsProgressActive), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressValueProperty = BindableProperty.Create(nameof(ProgressValue), typeof(double), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressElapsedTimeProperty = BindableProperty.Create(nameof(ProgressElapsedTime), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressRemainingTimeProperty = BindableProperty.Create(nameof(ProgressRemainingTime), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            NextExecutionDateTextProperty = BindableProperty.Create(nameof(NextExecutionDateText), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            IsAutomaticProperty = BindableProperty.Create(nameof(IsAutomatic), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            TimeSlotNameProperty = BindableProperty.Create(nameof(TimeSlotName), typeof(string), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            IsFertilizerProperty = BindableProperty.Create(nameof(IsFertilizer), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay, propertyChanged: OnSchedulePropertyChanged);
            UpstreamDeviceProperty = BindableProperty.Create(nameof(UpstreamDevice), typeof(bool), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
            NextExecutionDayColorProperty = BindableProperty.Create(nameof(NextExecutionDayColor), typeof(Color), typeof(DeviceScheduleEntry), null, BindingMode.TwoWay);
        }
    }
}
