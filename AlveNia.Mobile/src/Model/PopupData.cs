/*
 * Internal holder for start, duration and end times, integer layout values and an action string;
 * EndTime is never derived here.
 */
using System;

namespace AlveNia.Mobile.Model
{
    internal class PopupData
    {
        public TimeSpan StartTime { get; set; }
        public TimeSpan Duration { get; set; }
        public TimeSpan EndTime { get; set; }
        public int StartPoint { get; set; }
        public int Width { get; set; }
        public int ExtraTime { get; set; }
        public string Action { get; set; }
    }
}
