using System;

namespace ObreRel.Model
{
    /// <summary>
    /// The owner's current package order: users bought, used and left, and its period.
    /// </summary>
    public class OrderInfo
    {
        public int? TotalUserNo { get; set; }
        public int? RemainUserNo { get; set; }
        public int? UsedeUserNo { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? RemainDays { get; set; }
        public int? NoOfUsers { get; set; }
        public int? PackageID { get; set; }
    }
}
