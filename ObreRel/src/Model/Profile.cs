/*
 * A flat set of public auto-properties describing one account, with no behaviour and no
 * attributes. Ids for country, category, branch, management, department and package sit next to
 * plain name strings, and nothing in the class keeps the ids and names in step.
 */
using SQLite;
using ObreRel.Helper;

namespace ObreRel.Model
{
    public class Profile
    {
        public string ArName { get; set; }
        public string Logo { get; set; }
        public string OwnerName { get; set; }
        public string StrPassword { get; set; }
        /// <summary>
        /// Non-nullable ints such as AccountType and Accid read 0 when never set, while the int?
        /// fields read null.
        /// </summary>
        public int AccountType { get; set; }
        public string UserName { get; set; }
        public string JobTitleStr { get; set; }
        public string EnName { get; set; }
        public int? NumberOfEmployee { get; set; }
        public string PhoneNumber { get; set; }
        public int? CountryId { get; set; }
        /// <summary>
        /// These names are plain strings beside CountryId, so they can disagree with it if only one
        /// side is updated; the same holds for the management and department names.
        /// </summary>
        public string CountryEnNAME { get; set; }
        public string CountryArName { get; set; }
        public int? CategoryId { get; set; }
        /// <summary>
        /// AdminActivated and IsActivated default to false, whereas IsAutomatedDailyReport and
        /// IsLeader are bool? and start as null.
        /// </summary>
        public bool AdminActivated { get; set; }
        public string AccessToken { get; set; }
        public bool IsActivated { get; set; }
        public string CompanyCode { get; set; }
        public int Accid { get; set; }
        public string ActivationCode { get; set; }
        public bool? IsAutomatedDailyReport { get; set; }
        public string MobileKey { get; set; }
        public int? MobileType { get; set; }
        public string MemberCode { get; set; }
        public int? ManagerId { get; set; }
        public int? BranchId { get; set; }
        public string BranchName { get; set; }
        public int? ManagementId { get; set; }
        public string ManagementEnNAME { get; set; }
        public string ManagementArName { get; set; }
        public int? DepartmentId { get; set; }
        public string DepartmentEnName { get; set; }
        public string DepartmentArName { get; set; }
        public string Email { get; set; }
        public string HREmail { get; set; }
        public string OwnerPic { get; set; }
        public int? PackageID { get; set; }
        public bool? IsLeader { get; set; }
        public string CompanyArName { get; set; }
        public string CompanyEnName { get; set; }
        public string companyPic { get; set; }
        public int? OrderId { get; set; }
    }


}
