/*
 * Holds a mobile user's profile, company, organizational placement and session values as one flat
 * row that sqlite-net maps from these public properties.
 */
namespace ObreRel.SQLite
{
    public class SQlLiteMobileUser
    {
        /// <summary>
        /// Makes UserName the table's primary key, so the table holds at most one row per user
        /// name, and a plain insert of a duplicate fails with a constraint error.
        /// </summary>
        [global::SQLite.PrimaryKey]
        public string UserName { get; set; }

        public string ArName { get; set; }
        public string EnName { get; set; }
        public string OwnerName { get; set; }
        public string Logo { get; set; }
        /// <summary>
        /// Nullable integers map to nullable columns, so an unknown value is stored as NULL instead
        /// of 0.
        /// </summary>
        public int? NumberOfEmployee { get; set; }

        public string PhoneNumber { get; set; }
        public int? CountryId { get; set; }
        public string CountryEnNAME { get; set; }
        public string CountryArName { get; set; }
        public int? CategoryId { get; set; }
        public string StrPassword { get; set; }
        public bool AdminActivated { get; set; }
        public string AccessToken { get; set; }
        public bool IsActivated { get; set; }
        public string CompanyCode { get; set; }
        /// <summary>
        /// Unlike the other ids, Accid is not nullable and reads back as 0 when never set.
        /// </summary>
        public int Accid { get; set; }
        public string ActivationCode { get; set; }
        public int? AccountType { get; set; }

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
        /// <summary>
        /// The nullable bool keeps three states: true, false, or NULL when unset.
        /// </summary>
        public bool? IsLeader  { get; set; }
        public string CompanyArName { get; set; }
        public string CompanyEnName { get; set; }
        public string companyPic { get; set; }
        public string JobTitleStr { get; set; }
        public int? OrderId { get; set; }


        public string Language { get; set; }
    }



}
