/*
 * Describes a project: account and user ids, name and site details, linked modem, stand-by window
 * and schedule.
 */
using System;

namespace AlveNia.Core.Model.Schedule
{
    public class Project
    {
        public Guid Id { get; set; }
        public string AccountId { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// A project gets its id from the server, so one without an id was never saved.
        /// </summary>
        public bool IsNew => Id == Guid.Empty;

        public string Name { get; set; }
        public int Size { get; set; }
        public string Location { get; set; }
        public string Planting { get; set; }

        public ulong? ModemId { get; set; }
        public Modem Modem { get; set; }

        public bool IsStandBy { get; set; }
        public TimeSpan StandByStart { get; set; }
        public TimeSpan StandByDuration { get; set; }

        public ProjectSchedule ProjectSchedule { get; set; }

        /// <summary>
        /// Assigns every settable property to target. Modem and ProjectSchedule are class
        /// references, so target shares the same objects, and editing the target's schedule changes
        /// this project's schedule too. IsNew has no setter; it follows the copied Id.
        /// </summary>
        public void CopyTo(Project target)
        {
            target.Id = Id;
            target.AccountId = AccountId;
            target.UserId = UserId;
            target.Name = Name;
            target.Size = Size;
            target.Location = Location;
            target.Planting = Planting;
            target.ModemId = ModemId;
            target.Modem = Modem;
            target.IsStandBy = IsStandBy;
            target.StandByStart = StandByStart;
            target.StandByDuration = StandByDuration;
            target.ProjectSchedule = ProjectSchedule;
        }
    }
}
