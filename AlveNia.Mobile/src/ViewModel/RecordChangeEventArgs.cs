using System;


namespace AlveNia.Mobile.ViewModel
{
    /// <summary>
    /// Record change notification args
    /// </summary>
    public class RecordChangeEventArgs
    {
        /// <summary>
        /// Which kind of record change this notice reports.
        /// </summary>
        public RecordChangeAction Action { get; set; }
    }
}
