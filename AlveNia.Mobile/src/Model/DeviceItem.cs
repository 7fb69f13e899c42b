/*
 * Plain layout holder for one device entry; start point and label width default to zero, while
 * TimeDuration stays null until set.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.Text.Json.Serialization;

namespace AlveNia.Mobile.Model
{
    public class DeviceItem
    {
        public int StartPoint { get; set; } = 0;
        public int LabelWidth { get; set; } = 0;
        public string TimeDuration { get; set; }
        public Thickness TimeOffset { get; set; }
    }
}
