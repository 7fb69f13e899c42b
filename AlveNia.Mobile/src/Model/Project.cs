/*
 * Empty class with only a parameterless constructor; it holds no state.
 */
using AlveNia.Core.Model.Schedule;

namespace AlveNia.Mobile.Model
{
    public class Project
    {
        public Project()
        {
        }
    }
}
