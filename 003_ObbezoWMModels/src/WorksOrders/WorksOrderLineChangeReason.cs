namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// Represents a works order change reason within the SQL database, as well as the fields returned from the API
    /// </summary>
    public class WorksOrderLineChangeReason
    {
        /// <summary>
        /// Our sql server primary key identifier that we are using to identify this record in SQL Server
        /// </summary>
        public long ChangeReasonID { get; set; }

        /// <summary>
        /// The name of our works order change reason
        /// </summary>
        public string ChangeReason { get; set; }
    }
}
