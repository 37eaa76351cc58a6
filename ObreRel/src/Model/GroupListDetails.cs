using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A chat group (or task group) the current user belongs to, keyed by the server's ChatId.
    /// </summary>
    public class GroupListDetails
    {
        [PrimaryKey]
        public int ChatId { get; set; }
        public ChatType ChatType { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Group picture as base64 text.
        /// </summary>
        public string icon { get; set; }
        public string CreatedDate { get; set; }
    }
}
