using Newtonsoft.Json;
using System;

namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// This model object represents a transaction for a cost/time recording against on a works order
    /// </summary>
    public class WorksOrderCostTransaction
    {
        public long SiWorksOrderCostTransactionID { get; set; }
        public long SiWorksOrderLineID { get; set; }
        public decimal? ActualQuantity { get; set; }
        public string EmployeeName { get; set; }
        public string CostName{ get; set; }
        public string CostDescription { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? ActualHours { get; set; }
        public short? ActualMinutes { get; set; }
        public short? ActualSeconds { get; set; }


        /// <summary>
        /// Assembles the actualhours/minutes/second data into a formatted string for readability
        /// </summary>
        [JsonIgnore]
        public string HoursString
        {
            get
            {
                // Null parts print as nothing and values are not normalised. Null hours, 90
                // minutes and 0 seconds give " hrs 90 mins 0 sec ", with a trailing space.
                return $"{ActualHours} hrs {ActualMinutes} mins {ActualSeconds} sec ";
            }
        }
    }
}
