/*
 * Groups a project id, a device id and name, a new-device flag and an observable collection of
 * timeslots into one carrier object.
 */
using System.Collections.ObjectModel;
using AlveNia.Core.Model.Schedule;

namespace AlveNia.Mobile.Model
{
    public class NavigationData
    {
        public int ProjectId { get; set; }
        public long DeviceId { get; set; }
        public string DeviceItemName { get; set; }
        public bool IsNewDevice { get; set; }
        public ObservableCollection<Timeslot> Device { get; set; }
    }
}
