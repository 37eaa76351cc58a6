using System;
using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A review of a member's work on a task, keyed by the server's Id.
    /// </summary>
    public class CommentsTaskDetails
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public string CommentText { get; set; }
        public DateTime? DateOfComment { get; set; }
        public float? Rate { get; set; }
        public string ByName { get; set; }
        public string ByPic { get; set; }
    }
}
