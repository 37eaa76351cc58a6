using System;
using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A task request waiting for the current user's approval, keyed by the server's Id.
    /// ISApproved with IsOffline marks an approval made offline.
    /// </summary>
    public class UnApprovedTasks
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string title { get; set; }
        public DateTime? Assigneddate { get; set; }
        public string OwnerName { get; set; }
        public string UserName { get; set; }
        public bool ISApproved { get; set; }
        public bool IsOffline { get; set; }
    }
}
