/*
 * Carries the same task fields as Tasks in Task.cs plus GroupTaskType, but has no TaskType,
 * RequestTaskId, Budjet or Priority. It imports SQLite, yet no property carries an attribute.
 */
using System;
using SQLite;

namespace ObreRel.Model
{
    public class CreatedTaskResult
    {
        public int Id { get; set; }
        public int? OwnerId { get; set; }
        public int? RefernceTask { get; set; }
        public int? RefernceProject { get; set; }
        public int? RefernceBackLog { get; set; }
        public string title { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Nullable flags have three states, and null is distinct from false, so readers must
        /// handle all three; each flag has a matching nullable date.
        /// </summary>
        public bool? Accept { get; set; }
        public DateTime? AcceptDate { get; set; }
        public bool? rejected { get; set; }
        public DateTime? rejectedDate { get; set; }
        public bool? Seen { get; set; }
        public DateTime? SeenDate { get; set; }
        public GroupTaskType GroupTaskType { get; set; }
        public int? NumOfNews { get; set; }
        public bool? Rnew { get; set; }
        public int? NumOfReject { get; set; }
        public double? TaskAmeter { get; set; }
        public State State { get; set; }
        public bool? IsDeleted { get; set; }
    }
}
