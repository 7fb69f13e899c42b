/*
 * Selects history events by project and device ids, paged by Page and Row.
 */
using System.Collections.Generic;

namespace AlveNia.Core.Model.Schedule
{
    public class HistoryFilter
    {
        public string ProjectId { get; set; }
        public List<ulong> DeviceIDs { get; set; }
        public int Page { get; set; }
        public int Row { get; set; }
    }
}
