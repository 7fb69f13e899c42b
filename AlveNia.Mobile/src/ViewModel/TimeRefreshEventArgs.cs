/*
 * Event data carrying the single timestamp supplied when a time refresh is raised.
 */
using System;

namespace AlveNia.Mobile.ViewModel
{
    public class TimeRefreshEventArgs : EventArgs
    {
        public DateTimeOffset Now { get; }
        public TimeRefreshEventArgs(DateTimeOffset now)
        {
            Now = now;
        }
    }
}
