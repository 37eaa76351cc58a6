using System;
using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A task created while offline; its fields are posted to CreateTask when the network comes
    /// back, then the row is deleted. The doubled last letters are the names the replay reads.
    /// </summary>
    public class OfflineTask
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public bool? IsReapted { get; set; }
        public TaskRepeatedPeriod? TaskRepeatedPeriodd { get; set; }
        public DateTime? EndTimeForRepeatt { get; set; }
        public int? OwnerIdd { get; set; }
        public string Title { get; set; }
        public string Decription { get; set; }
        public DateTime? StartDatee { get; set; }
        public DateTime? EndDatee { get; set; }
        public int? Priorityy { get; set; }
        public bool? ByOwnerr { get; set; }
        /// <summary>
        /// Ids of the assignees as text, for example "5,9,".
        /// </summary>
        public string AssignToListt { get; set; }
        public string TodoList { get; set; }
    }

    /// <summary>
    /// A file of an OfflineTask; TaskAttchmentId is the OfflineTask's Id.
    /// </summary>
    public class OfflineAttachments
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int TaskAttchmentId { get; set; }
        public byte[] Stream { get; set; }
        public string filePath { get; set; }
        public string Filetype { get; set; }
    }

    /// <summary>
    /// Table created and cleared with the others; nothing reads or writes its rows.
    /// </summary>
    public class UpdateOfflineTask
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }

    /// <summary>
    /// Table created and cleared with the others; nothing reads or writes its rows.
    /// </summary>
    public class MessageDetialsOffline
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }

    /// <summary>
    /// Last time one list (MethodType) was synced from the server.
    /// </summary>
    public class UpdateDataDate
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public MethodType MethodType { get; set; }
        public DateTime? LastUpdateDate { get; set; }
    }

    /// <summary>
    /// The day the repeated tasks were last created on the server from this device.
    /// </summary>
    public class DailyDate
    {
        public DateTime Date { get; set; }
    }
}
