using System;
using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// One row of the notifications panel, from the server or from a push. ActionType says what it
    /// points to: "0" private chat, "1" group chat, "2" task, "3" task chat, "4" approval request.
    /// Rows are found by NotificationPanelID; a push may repeat an id, so rows are keyed by a
    /// local id.
    /// </summary>
    public class Notifications
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public int NotificationPanelID { get; set; }
        public string ActionType { get; set; }
        public int? IdFrom { get; set; }
        public string FromName { get; set; }
        public int? GroupId { get; set; }
        public string GroupTitle { get; set; }
        /// <summary>
        /// "1" a task the user assigned to UserId, "2" a task assigned to the user.
        /// </summary>
        public string TaskType { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Message { get; set; }
        public string Icon { get; set; }
        public DateTime NotificationDate { get; set; }
        public NotificationState NotificationState { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// How long ago, as shown in the panel ("now", "5 minutes ago", ...).
        /// </summary>
        public string Date { get; set; }
    }
}
