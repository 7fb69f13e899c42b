/*
 * Wraps a single integer day count, which defaults to zero when unset.
 */
namespace AlveNia.Mobile.Model
{
    public class ScheduleDayNum
    {
        public ScheduleDayNum()
        {
        }

        public int DaysNum { get; set; }
    }
}
