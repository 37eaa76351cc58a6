using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// One member of one chat group. The server rows carry no GroupID; it is set from the group
    /// being loaded. A contact can be in several groups, so rows are keyed by a local id.
    /// </summary>
    public class UserContactGroup
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public int Contact_ID { get; set; }
        public int GroupID { get; set; }
        public string EnglishName { get; set; }
        public string Pic { get; set; }
    }
}
