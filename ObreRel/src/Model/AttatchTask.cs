using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A file attached to a task, keyed by the server's Id; TaskId is the task it belongs to.
    /// filePath is relative to Uploads/Attachments and starts with its own slash.
    /// </summary>
    public class AttatchTask
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int TaskId { get; set; }
        public int TaskAttchmentId { get; set; }
        public string filePath { get; set; }
        public string Filetype { get; set; }
        public string Pic { get; set; }
        public byte[] ServerFileStram { get; set; }
    }

    /// <summary>
    /// A file picked for a task that is not created yet; sent with the task once it exists.
    /// </summary>
    public class Attatchments
    {
        public int Id { get; set; }
        public int TaskAttchmentId { get; set; }
        public string filePath { get; set; }
        public string Filetype { get; set; }
        public string Pic { get; set; }
        public byte[] stream { get; set; }
    }
}
