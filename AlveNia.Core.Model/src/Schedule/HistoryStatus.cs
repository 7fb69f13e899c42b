/*
 * One history event with message, time, level and type; the history converters read Level and
 * Type.
 */
using System;

namespace AlveNia.Core.Model.Schedule
{
    public class HistoryStatus
    {
        public string Message { get; set; }
        public DateTimeOffset Datetime { get; set; }
        public string Level { get; set; }
        public string Type { get; set; }
    }
}
