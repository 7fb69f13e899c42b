/*
 * Identifies a modem by id and an optional reference, and displays as its id.
 */
namespace AlveNia.Core.Model.Schedule
{
    public class Modem
    {
        public ulong ModemId { get; set; }
        public long? ModemReference { get; set; }

        public override string ToString() => ModemId.ToString();
    }
}
