using System;
using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A task the current user sent (owns), keyed by the server's Id. IsOffline with IsDelete marks
    /// a delete made offline; IsOffline alone an edit made offline.
    /// </summary>
    public class TasksOfCurOwner
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? Owner { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public string Decription { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public DateTime? Finishdate { get; set; }
        public DateTime? Assigneddate { get; set; }
        public string AssigneddateString { get; set; }
        public int? Priority { get; set; }
        public bool? Repeated { get; set; }
        public TaskRepeatedPeriod? TaskRepeatedPeriod { get; set; }
        public DateTime? EndTimeForRepeat { get; set; }
        public GroupTaskType? GroupTaskType { get; set; }
        public int? State { get; set; }
        public float? Ameter { get; set; }
        public byte[] SoundDescriptionsbytes { get; set; }
        public int? NumberOfAssigned { get; set; }
        public string RDays { get; set; }
        public bool IsOffline { get; set; }
        public bool IsDelete { get; set; }
    }
}
