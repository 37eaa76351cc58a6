using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;

namespace ObreRel.DataSource
{
    public partial class TeamMemberDS
    {
        /// <summary>
        /// Holds the response of the most recent request made through this instance.
        /// </summary>
        public DataServiceResponse fullresult { get; set; }
        SQlLiteDataSource sql;
    }
}
