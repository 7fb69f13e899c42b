/*
 * Fills DevicesStackPanel with one DeviceItem per device status, keeps each item bound to its
 * status object, and rebuilds the selected item when Reload is clicked. When a timeslot grid gains
 * a child Grid, the page sums the active minutes in that device's schedule, turns the total into a
 * start index and passes it, once per timeslot, to PaintBackground for that timeslot's day.
 * _viewModel.DevicesStatus holds the device data and the panel's children are what is shown; the
 * two are matched only by DeviceId. OnAppearing must fill the panel first, since the reload and
 * timeslot code look items up there.
 */
using AlveNia.Mobile.ViewModel;
using AlveNia.Mobile.CostumControls;
using CommunityToolkit.Maui.Alerts;
using AlveNia.Core.Model.Schedule;
using System.Globalization;

namespace AlveNia.Mobile.Views;

public partial class SchedulePage : ContentPage
{
    private IServiceProvider _serviceProvider;

    /// <summary>
    /// Also the page's BindingContext; its DevicesStatus is enumerated as device statuses and is
    /// also cast to DeviceStatusViewModel for selection and schedule loading.
    /// </summary>
    private ScheduleViewModel _viewModel;

    private Dictionary<ulong, DeviceItem> _deviceItems;

    public SchedulePage(ScheduleViewModel viewModel)
    {
        InitializeComponent();
        // One assignment sets both, so bindings that search for an ancestor BindingContext of type
        // ScheduleViewModel resolve to this view model.
        BindingContext = _viewModel = viewModel;
        _deviceItems = new();
    }

    private static DataTemplate CreateDeviceItemTemplate()
    {
        // Each item binds to properties of whatever data object becomes its BindingContext, while
        // the command comes from the nearest ancestor whose BindingContext is a ScheduleViewModel.
        return new DataTemplate(() =>
        {
            var deviceItem = new DeviceItem();
            deviceItem.SetBinding(DeviceItem.DeviceItemNameProperty, new Binding("DeviceName"));
            deviceItem.SetBinding(DeviceItem.DeviceIdProperty, new Binding("DeviceId"));
            deviceItem.SetBinding(DeviceItem.AddNewDeviceProperty, new Binding("DeleteUpdateDeviceCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ScheduleViewModel))));
            deviceItem.SetBinding(DeviceItem.BatteryLevelProperty, new Binding("BatteryLevel"));
            deviceItem.SetBinding(DeviceItem.StateProperty, new Binding("State"));
            deviceItem.SetBinding(DeviceItem.SignalProperty, new Binding("SignalQuality"));
            deviceItem.SetBinding(DeviceItem.DeviceDataProperty, new Binding("Schedule"));
            return deviceItem;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Clearing is needed because AddDeviceAsync skips ids already present when not updating,
        // so items from an earlier appearance would keep their old values. AddDeviceAsync contains
        // no await, so each call finishes in turn and the children follow DevicesStatus order.
        DevicesStackPanel.Children.Clear();
        var tasks = new List<Task>();

        foreach (var device in _viewModel.DevicesStatus)
        {
            tasks.Add(AddDeviceAsync(device));
        }

        await Task.WhenAll(tasks);
    }

    private async void btnReload_Clicked(object sender, EventArgs e)
    {
        // Only DeviceItem children are checked, and the first selected one wins.
        var currentDevice = DevicesStackPanel.Children.FirstOrDefault(d => d is DeviceItem && ((DeviceItem)d).IsSelected);

        if (currentDevice is null)
        {
            await Toast.Make("Chose first one Device", textSize: 18).Show();
            return;
        }

        // The steps run in order: a fresh device list is fetched and the entry with the selected
        // id becomes DeviceSelected (null if none matches), the wake schedule is loaded, and only
        // then is the item rebuilt from DevicesStatus.
        IsBusy = true;

        (_viewModel.DevicesStatus as DeviceStatusViewModel).DeviceSelected = (await _viewModel.DevicesStatus.GetDevices(false))
            .FirstOrDefault(d => d.DeviceId == (currentDevice as DeviceItem).DeviceId);

        await (_viewModel.DevicesStatus as DeviceStatusViewModel).GetWakeSchedule();

        await UpdateDeviceItemAsync((currentDevice as DeviceItem).DeviceId);

        IsBusy = false;
    }

    private async Task AddDeviceAsync(DeviceStatusViewModel status, bool update = false)
    {
        var deviceItem = CreateDeviceItem(status);

        // With update true the predicate is false for every child, so Any is false and the item is
        // always appended; with update false an item whose id is already in the panel is not
        // added.
        if (!DevicesStackPanel.Children.Any(d => d is DeviceItem && ((DeviceItem)d).DeviceId == deviceItem.DeviceId && update is false))
            DevicesStackPanel.Children.Add(deviceItem);
    }

    private DeviceItem CreateDeviceItem(DeviceStatusViewModel _viewModel)
    {
        // Here _viewModel is the parameter, not the page field. DeviceData starts as a new list
        // built by ToList from the status's Schedule.
        var devideItem = new DeviceItem
        {
            DeviceId = _viewModel.DeviceId,
            DeviceItemName = _viewModel.DeviceName,
            DeviceData = _viewModel.Schedule.ToList(),
            BatteryLevel = _viewModel.BatteryLevel,
            DeleteDeviceCommand = _viewModel.DeleteUpdateDeviceCommand,
            State = _viewModel.State,
            Signal = _viewModel.SignalQuality
        };
        // The command binding resolves once the item sits in DevicesStackPanel under this page;
        // the other bindings use the status object as Source, so later changes to its properties
        // reach the item.
        devideItem.SetBinding(DeviceItem.AddNewDeviceProperty, new Binding { Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ScheduleViewModel)), Path = "DeleteUpdateDeviceCommand" });
        devideItem.SetBinding(DeviceItem.DeviceItemNameProperty, new Binding { Path = "DeviceName", Source = _viewModel });
        devideItem.SetBinding(DeviceItem.DeviceIdProperty, new Binding { Path = "DeviceId", Source = _viewModel });

        devideItem.SetBinding(DeviceItem.BatteryLevelProperty, new Binding { Path = "BatteryLevel", Source = _viewModel });
        devideItem.SetBinding(DeviceItem.StateProperty, new Binding { Path = "State", Source = _viewModel });
        devideItem.SetBinding(DeviceItem.SignalProperty, new Binding { Path = "SignalQuality", Source = _viewModel });
        devideItem.SetBinding(DeviceItem.DeviceDataProperty, new Binding { Path = "Schedule", Source = _viewModel });
        return devideItem;
    }

    private async Task UpdateDeviceItemAsync(ulong deviceId)
    {
        var existingItem = DevicesStackPanel.Children.FirstOrDefault(d => d is DeviceItem && ((DeviceItem)d).DeviceId == deviceId) as DeviceItem;

        if (existingItem is null)
            return;

        // Removing and then re-adding with update true puts the rebuilt item at the end of the
        // panel.
        DevicesStackPanel.Children.Remove(existingItem);

        // The device's status is taken for the rebuild, also when its schedule is empty.
        var device = _viewModel.DevicesStatus.FirstOrDefault(d => d.DeviceId == existingItem.DeviceId);

        await AddDeviceAsync(device, true);
    }

    private async void TimeslotGrid_ChildAdded(object sender, ElementEventArgs e)
    {
        if (e.Element is Grid)
        {
            if ((sender as Grid).BindingContext is null) return;

            // The sender must sit two levels below a DeviceItem; otherwise the cast throws
            // InvalidCastException.
            await BindDataAsync(((DeviceItem)(sender as Grid).Parent.Parent).DeviceId);
        }
    }

    private async Task BindDataAsync(ulong id)
    {
        var _deviceStatus = _viewModel.DevicesStatus
                .Select((d, index) => new { Device = d, Index = index })
                .FirstOrDefault(x => x.Device.DeviceId == id);

        if (_deviceStatus is not null)
        {
            // The result is computed once from the status's schedule and reused for every
            // timeslot; only the day index differs between calls.
            var result = await CheckActivityTimeSlot(_deviceStatus.Device.Schedule);

            // The panel item is found by its device id: a reloaded item moves to the end of the
            // panel, so the panel's order differs from DevicesStatus.
            foreach (var child in DevicesStackPanel.Children.OfType<DeviceItem>().First(d => d.DeviceId == id)
                .DeviceData)
            {
                // ParseExact throws FormatException for any Time not in 24-hour "HH:mm" form,
                // which ends the loop.
                var time = DateTime.ParseExact(child.Time, "HH:mm", CultureInfo.InvariantCulture);

                // Days map to index 0 for Sunday through 6 for Saturday. Each timeslot causes one
                // SetInitialTimeSlot call, and a Day outside these seven causes none; first-time
                // calls leave predecessor at its default 0.
                if (child.Day == Enum.WeekDays.Sunday && result.isFirstTime)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 0, true);
                }
                else if (child.Day == Enum.WeekDays.Sunday && result.isFirstTime is false)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 0, false, result.predecessor);
                }

                if (child.Day == Enum.WeekDays.Monday && result.isFirstTime)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 1, true);
                }
                else if (child.Day == Enum.WeekDays.Monday && result.isFirstTime is false)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 1,false, result.predecessor);
                }

                if (child.Day == Enum.WeekDays.Tuesday && result.isFirstTime)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 2, true);
                }
                else if (child.Day == Enum.WeekDays.Tuesday && result.isFirstTime is false)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 2, false, result.predecessor);
                }

                if (child.Day == Enum.WeekDays.Wednesday && result.isFirstTime)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 3, true);
                }
                else if (child.Day == Enum.WeekDays.Wednesday && result.isFirstTime is false)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 3, false, result.predecessor);
                }

                if (child.Day == Enum.WeekDays.Thursday && result.isFirstTime)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 4, true);
                }
                else if (child.Day == Enum.WeekDays.Thursday && result.isFirstTime is false)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 4, false, result.predecessor);
                }

                if (child.Day == Enum.WeekDays.Friday && result.isFirstTime)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 5, true);
                }
                else if (child.Day == Enum.WeekDays.Friday && result.isFirstTime is false)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 5, false, result.predecessor);
                }

                if (child.Day == Enum.WeekDays.Saturday && result.isFirstTime)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 6, true);
                }
                else if (child.Day == Enum.WeekDays.Saturday && result.isFirstTime is false)
                {
                    await SetInitialTimeSlot(result.totalMinutes, id, 6, false, result.predecessor);
                }
            }
        }
    }

    /// <summary>
    /// Get total number of active minutes
    /// </summary>
    private async Task<(int totalMinutes, bool isFirstTime, int predecessor)>  CheckActivityTimeSlot(IList<Timeslot> schedule)
    {
        int minutes = 0;

        if (schedule is null)
            return (minutes, false, 0);

        int i = 0;
        // Entries are read as pairs, start at i and end at i + 1, and a trailing odd entry ends
        // the loop. i ends as the number of entries in complete pairs: 4 entries give 4, 3 give 2,
        // and 0 or 1 give 0.
        for (; i < schedule.Count; i += 2)
        {
            // activation
            if (i + 1 < schedule.Count)
            {
                var start = DateTime.ParseExact(schedule[i].Time, "HH:mm", CultureInfo.InvariantCulture);
                var end = DateTime.ParseExact(schedule[i + 1].Time, "HH:mm", CultureInfo.InvariantCulture);

                // Counts each minute from start to end inclusive: 08:00 to 08:30 gives 31. Both
                // times parse onto the same date, so an end earlier than its start adds 0, and at
                // most 1441 steps run, so the 10081 limit is never reached.
                for (int j = 0; j < 10081; j++)
                {
                    if (j != 0)
                        start = start.AddMinutes(1);

                    if (start.CompareTo(end) <= 0)
                    {
                        minutes++;
                    }
                    else break;
                }
            }
            else break;
        }

        // isFirstTime is true only when no complete pair exists; a null schedule returned false
        // earlier. predecessor carries i.
        return i == 0 ? (minutes, true, 0) : (minutes, false, i);
    }

    private async Task SetInitialTimeSlot(int totalMinutes, ulong deviceId, int day, bool isFirstTime, int predecessor = 0)
    {
        var timeslotGrid = FindGrid($"TimeslotGrid-{deviceId}", $"SignalView");

        // The start index falls as the total's power of ten grows: 31 minutes gives base 10 and
        // floor(1008 × 0.8) = 806, 250 gives 80, and 1440 gives 8.
        decimal indexBase = CalculateBaseIndex(totalMinutes);

        var startIndex = Math.Floor(10080 / indexBase * 0.8M);

        PaintBackground((int)startIndex, isFirstTime, timeslotGrid, day, predecessor);
    }

    private int CalculateBaseIndex(int totalMinutes)
    {
        // Yields the largest power of ten not above totalMinutes. For 0, Log10 gives negative
        // infinity and Pow gives 0, and 1 to 9 give 1, so every total from 0 to 99 ends up as 10.
        int indexBase = (int)System.Math.Pow(10, System.Math.Floor(System.Math.Log10(totalMinutes)));

        if (indexBase <= 1) { indexBase = 10; }

        return indexBase;
    }
}
