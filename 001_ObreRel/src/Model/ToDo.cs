using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A to-do of a team member's task, keyed by the server's Id. State is 2 for a checked (done)
    /// item and 4 for an unchecked one.
    /// </summary>
    public class ToDoTeamMembers
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public int? State { get; set; }
        public bool? IsSelected { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsEnable { get; set; }
        public bool IsOffline { get; set; }
    }

    /// <summary>
    /// A to-do added offline to a team member's task; deleted once it is sent.
    /// </summary>
    public class ToDoMemberOff
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public bool IsOffline { get; set; }
    }

    /// <summary>
    /// A to-do of a task assigned to the current user, keyed by the server's Id. State is 2 for a
    /// checked (done) item and 4 for an unchecked one.
    /// </summary>
    public class ToDoInbox
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public int? State { get; set; }
        public bool? IsSelected { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsEnable { get; set; }
        public bool IsOffline { get; set; }
    }

    /// <summary>
    /// A to-do of a task the current user sent, keyed by the server's Id. IsOffline marks an edit
    /// made offline, together with IsDelete a removal made offline.
    /// </summary>
    public class ToDoSent
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public string Title { get; set; }
        public bool IsOffline { get; set; }
        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// A to-do added offline to a sent task; deleted once it is sent.
    /// </summary>
    public class ToDoSentOff
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public string Title { get; set; }
        public bool IsOffline { get; set; }
    }

    /// <summary>
    /// Table created and cleared with the others; nothing reads or writes its rows.
    /// </summary>
    public class ToDoMyTeam
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }

    /// <summary>
    /// A to-do as the server lists it for a task.
    /// </summary>
    public class ToDoItem
    {
    }
}
