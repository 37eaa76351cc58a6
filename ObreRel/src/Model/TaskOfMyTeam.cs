using System;
using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A task of the current user's team as traced from the side menu, keyed by the server's Id.
    /// </summary>
    public class TaskOfMyTeam
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public DateTime? Assigneddate { get; set; }
        public float? Ameter { get; set; }
        public int? Priority { get; set; }
        public string TaskState { get; set; }
        public string ColorHex { get; set; }
        public string OwnerName { get; set; }
        public string UserName { get; set; }
    }
}
