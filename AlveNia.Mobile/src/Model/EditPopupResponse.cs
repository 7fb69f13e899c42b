/*
 * Carries a device edit popup's result: the name, the cycle, and the repeater and deletion flags.
 */
namespace AlveNia.Mobile.Model
{
    public class EditPopupResponse
    {
        public string DeviceName { get; set; }
        public int DeviceCycle { get; set; }
        public bool IsRepeater { get; set; }
        public bool IsDeleted { get; set; }
    }
}
