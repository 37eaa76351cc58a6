using System;
using SQLite;

namespace ObreRel.Model
{
    /// <summary>
    /// A contact: a company member (Contact_ID is the member's account id) or, with Contact_ID -1,
    /// a phone-book entry that is not a member.
    /// </summary>
    public class UserContact
    {
        [PrimaryKey]
        public int Contact_ID { get; set; }
        public string Contact_DisplayName { get; set; }
        public string Contact_Number { get; set; }
        public string Contact_Postion { get; set; }
        /// <summary>
        /// Picture as a URL or as base64 text.
        /// </summary>
        public string Contact_Image { get; set; }
        public string Contact_TaskPersetage { get; set; }
        public bool? IsPin { get; set; }
        public bool? IsCommon { get; set; }
        public DateTime? LastActionDate { get; set; }
        public int ChatCount { get; set; }
        public string LeaderColor { get; set; }
        public int? TotalProgress { get; set; }
        public int? tasksinDanger { get; set; }
        public int? numOfTeam { get; set; }
        public int? NumberOfTasks { get; set; }
    }
}
