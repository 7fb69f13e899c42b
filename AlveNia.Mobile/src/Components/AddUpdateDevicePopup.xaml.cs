/*
 * Lets the user set a timeslot's start, end and duration (hour and minute pickers) and keeps the
 * three consistent. Changing the start or a picker recomputes the end, and changing the end
 * recomputes the pickers. Minutes are rounded down to multiples of five. An end earlier than the
 * start is kept only when it equals the start plus the duration minus 24 hours, meaning the slot
 * crosses midnight. SelectedHours and SelectedMinutes mirror the pickers as strings, which lets
 * the end handler tell whether the pickers already show a duration. Saving a new slot checks it
 * against the shared list, then closes the popup with a PopupData describing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Maui.Markup;
using AlveNia.Mobile.Model;
using AlveNia.Core.Model.Schedule;
using CommunityToolkit.Maui.Views;

namespace AlveNia.Mobile.Components;

public partial class AddUpdateDevicePopup : Popup
{
    private readonly Timeslot _timeslot; //for update only
    /// <summary>
    /// Shared list that a new slot is checked against; cancel may add the edited slot back into it.
    /// </summary>
    private readonly ObservableCollection<Timeslot> _timeslotsList;
    public string? SelectedHours { get; set; }
    public string? SelectedMinutes { get; set; }
    /// <summary>
    /// Starts false here and is only read by cancel; a caller that sets it true gets _timeslot
    /// restored on cancel.
    /// </summary>
    public bool IsTimeslotRemoved { get; set; }

    /// <summary>
    /// A null timeslot means adding, so the delete button is hidden. The pickers default to "0"
    /// before their values are copied, so the ToString calls never see a null item.
    /// </summary>
    public AddUpdateDevicePopup(Timeslot? timeslot, ObservableCollection<Timeslot> timeslotsList)
	{
		InitializeComponent();
        _timeslot = timeslot;
        _timeslotsList = timeslotsList;
        IsTimeslotRemoved = false;
        HourPicker.SelectedItem ??= "0";
        MinutePicker.SelectedItem ??= "0";
        SelectedHours = HourPicker.SelectedItem.ToString();
        SelectedMinutes = MinutePicker.SelectedItem.ToString();
        if (_timeslot == null)
        {
            DeleteButton.IsVisible = false;
            return;
        }

        StartTime.Time = _timeslot.StartTime;
        // The duration's parts become picker strings, e.g. 1:30 selects "1" and "30".
        HourPicker.SelectedItem = _timeslot.Duration.Hours.ToString();
        MinutePicker.SelectedItem = _timeslot.Duration.Minutes.ToString();
        // For an edit, end time is start plus duration, wrapped past midnight, e.g. 22:00 plus 3h gives 01:00.
        TimeSpan dur = new(int.Parse(HourPicker.SelectedItem.ToString()), int.Parse(MinutePicker.SelectedItem.ToString()), 0);
        EndTime.Time = StartTime.Time + dur < TimeSpan.FromHours(24) ? StartTime.Time + dur : StartTime.Time + dur - TimeSpan.FromHours(24);
    }

    /// <summary>
    /// A zero duration is rejected first, e.g. 0 hours and 0 minutes shows an alert and leaves the
    /// popup open.
    /// </summary>
    private async void Save_Button_Clicked(object sender, EventArgs e)
    {
        int hour = int.Parse(HourPicker.SelectedItem.ToString());
        int minute = int.Parse(MinutePicker.SelectedItem.ToString());
        PopupData result;
        if (hour == 0 && minute == 0)
        {
            await Shell.Current.DisplayAlert("ERROR", "Sorry, the time duration should not be 0 .", "ok");
            return;
        }
        HourPicker.SelectedItem ??= "0";
        MinutePicker.SelectedItem ??= "0";

        if(_timeslot == null)
        {
            // The end before any wrap, past 24:00 when the slot crosses midnight.
            TimeSpan end = StartTime.Time.Value.Add(new TimeSpan(hour, minute, 0));
            // Every existing slot is tested, and the first overlap stops the save.
            for (int i = 0; i < _timeslotsList.Count(); i++)
            {
                // Rejects a new slot that starts at the start of an existing slot or inside it, that
                // ends strictly inside it, or that starts before and ends after an existing start.
                // Touching edges (end equals another start) are allowed.
                if ((StartTime.Time >= _timeslotsList[i].StartTime && StartTime.Time < _timeslotsList[i].StartTime.Add(_timeslotsList[i].Duration))
                    || (end > _timeslotsList[i].StartTime && end < _timeslotsList[i].StartTime.Add(_timeslotsList[i].Duration))
                    || (StartTime.Time < _timeslotsList[i].StartTime && end > _timeslotsList[i].StartTime))
                {
                    await Shell.Current.DisplayAlert("ERROR", "You couldn't add two timeslots inside each other", "ok");
                    return;
                }
            }
            TimeSpan dur = new TimeSpan(int.Parse(HourPicker.SelectedItem.ToString()), int.Parse(MinutePicker.SelectedItem.ToString()), 0);
            // StartPoint is the start in minutes from midnight and Width the duration in minutes;
            // ExtraTime counts minutes past 24:00. E.g. 23:00 plus 2h gives 1380, 120 and 60,
            // while a slot ending exactly at 24:00 gets ExtraTime 0.
            if (StartTime.Time.Value.Add(dur) <= TimeSpan.FromHours(24))
            {
                result = new PopupData { Action = "Add", StartTime = StartTime.Time.Value, Duration = dur, EndTime = EndTime.Time.Value, StartPoint = (int)StartTime.Time.Value.TotalMinutes, Width = (int)dur.TotalMinutes, ExtraTime = 0 };
            }
            else
            {
                result = new PopupData { Action = "Add", StartTime = StartTime.Time.Value, Duration = dur, EndTime = EndTime.Time.Value, StartPoint = (int)StartTime.Time.Value.TotalMinutes, Width = (int)dur.TotalMinutes, ExtraTime = (int)((StartTime.Time.Value.Add(dur)) - TimeSpan.FromHours(24)).TotalMinutes };
            }
        }
        else
        {
            // For an existing slot no overlap check runs, and the popup closes with an empty
            // PopupData.
            result = new PopupData { };
        }
        Close(result);
    }

    /// <summary>
    /// Closes with an empty PopupData, the same result the edit branch of save gives.
    /// </summary>
    private void Delete_Button_Clicked(object sender, EventArgs e)
    {
        HourPicker.SelectedItem ??= "0";
        MinutePicker.SelectedItem ??= "0";
        Close(new PopupData());
    }
    /// <summary>
    /// Closes with no result.
    /// </summary>
    private void Cancel_Button_Clicked(object sender, EventArgs e)
    {
        if (IsTimeslotRemoved)
        {
            _timeslotsList.Add(_timeslot);
        }
        Close();
    }

    /// <summary>
    /// After rounding, e.g. 10:07 to 10:05, the handler returns without touching the end; the end
    /// is only recomputed when the start's minutes are already a multiple of five.
    /// </summary>
    private void StartTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (StartTime == null)
            return;
        //round minutes down to a multiple of 5, as for the end time
        if (StartTime.Time.Value.Minutes % 5 != 0)
        {
            StartTime.Time = new TimeSpan(StartTime.Time.Value.Hours, StartTime.Time.Value.Minutes / 5 * 5, 0);
            return;
        }
        //duration
        HourPicker.SelectedItem ??= "0";
        MinutePicker.SelectedItem ??= "0";
        TimeSpan dur = new(int.Parse(HourPicker.SelectedItem.ToString()), int.Parse(MinutePicker.SelectedItem.ToString()), 0);
        //Check if endTime goes over 00:00
        if (StartTime.Time.Value.Add(dur) < TimeSpan.FromHours(24))
        {
            EndTime.Time = StartTime.Time.Value.Add(dur);
        }
        else
        {
            // E.g. start 22:00 and a 3h duration gives 3h minus 2h, so the end is 01:00.
            EndTime.Time = dur - (TimeSpan.FromHours(24) - StartTime.Time);
        }
        // After a wrap the slot crosses midnight and ends the next day; any other end earlier than
        // the start resets the end to the start and the duration to zero.
        if (EndTime.Time < StartTime.Time && StartTime.Time.Value.Add(dur) < TimeSpan.FromHours(24))
        {
            Shell.Current.DisplayAlert("ERROR", "Sorry, the EndTime should always be superior to StartTime .", "ok");
            EndTime.Time = StartTime.Time;
        }
    }

    private void EndTime_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (StartTime == null)
            return;
        //round minutes down to a multiple of 5
        if (EndTime.Time.Value.Minutes % 5 != 0)
            EndTime.Time = new TimeSpan(EndTime.Time.Value.Hours, EndTime.Time.Value.Minutes / 5 * 5, 0);

        // E.g. start 22:00, pickers "3" and "0", end 01:00: 01:00 plus 24h equals 25:00, which is
        // 22:00 plus 3h, so the end is kept.
        if (EndTime.Time < StartTime.Time)
        {
            // A slot that crosses midnight ends the next day, at the start plus the pickers' duration.
            if (EndTime.Time.Value.Add(TimeSpan.FromHours(24)) == StartTime.Time.Value.Add(new TimeSpan(int.Parse(SelectedHours), int.Parse(SelectedMinutes), 0)))
                return;
            Shell.Current.DisplayAlert("ERROR", "Sorry, the EndTime should always be superior to StartTime .", "ok");
            EndTime.Time = StartTime.Time;
            return;
        }

        // E.g. 10:05 to 12:35 gives hours "2" and minutes "30".
        TimeSpan dur = EndTime.Time.Value - StartTime.Time.Value;
        HourPicker.SelectedItem ??= "0";
        MinutePicker.SelectedItem ??= "0";

        // Equal strings mean the pickers already show this duration, for instance after a picker
        // handler moved the end, so they are left as they are.
        if ((dur.Hours.ToString() == SelectedHours) && (dur.Minutes.ToString() == SelectedMinutes))
            return;

        SelectedHours = dur.Hours.ToString();
        SelectedMinutes = dur.Minutes.ToString();
        HourPicker.SelectedItem = dur.Hours.ToString();
        // Minutes are rounded down to a multiple of five, e.g. 32 selects "30".
        MinutePicker.SelectedItem = (dur.Minutes / 5 * 5).ToString();
    }

    /// <summary>
    /// Refreshes the string mirrors, then sets the end to start plus duration, wrapping past
    /// midnight. The early return compares the unwrapped sum, so a wrapped end is always written
    /// again.
    /// </summary>
    private void MinutePicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (StartTime == null)
            return;
        HourPicker.SelectedItem ??= "0";
        MinutePicker.SelectedItem ??= "0";
        SelectedHours = HourPicker.SelectedItem.ToString();
        SelectedMinutes = MinutePicker.SelectedItem.ToString();

        TimeSpan dur = new(int.Parse(SelectedHours ?? (SelectedHours = "0")), int.Parse(SelectedMinutes ?? (SelectedMinutes = "0")), 0);
        if (StartTime.Time.Value.Add(dur) == EndTime.Time)
        {
            SelectedMinutes = (dur.Minutes).ToString();
            return;
        }
        //Check if endTime goes over 00:00
        if (StartTime.Time.Value.Add(dur) < TimeSpan.FromHours(24))
        {
            EndTime.Time = StartTime.Time.Value.Add(dur);
        }
        else
        {
            EndTime.Time = dur - (TimeSpan.FromHours(24) - StartTime.Time);
        }
        SelectedMinutes = (dur.Minutes ).ToString();
    }

    /// <summary>
    /// Works like the minute picker handler; after the hour changes, the end moves to the new start
    /// plus duration.
    /// </summary>
    private void HourPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (StartTime == null)
            return;
        HourPicker.SelectedItem ??= "0";
        MinutePicker.SelectedItem ??= "0";
        SelectedHours = HourPicker.SelectedItem.ToString();
        SelectedMinutes = MinutePicker.SelectedItem.ToString();
        TimeSpan dur = new(int.Parse(SelectedHours ?? (SelectedHours = "0")), int.Parse(SelectedMinutes ?? (SelectedMinutes = "0")), 0);
        if (StartTime.Time.Value.Add(dur) == EndTime.Time)
        {
            return;
        }
        //Check if endTime goes over 00:00
        if (StartTime.Time.Value.Add(dur) < TimeSpan.FromHours(24))
        {
            EndTime.Time = StartTime.Time.Value.Add(dur);
        }
        else
        {
            EndTime.Time = dur - (TimeSpan.FromHours(24) - StartTime.Time);
        }
        SelectedHours = dur.Hours.ToString();
    }
}
