using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// Represents a works order operation which we need to automatically resolve from the bin number to work orders
    /// we want to look this up. Operations are used to track operator time in works orders against certain operations
    /// on the shop floor.
    /// </summary>
    public class Operation: ISearchable<Operation>
    {
        public long SiOperationID { get; set; }
        public long SiWorksOrderID { get; set; }
        public long SiWorksOrderLineID { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string OperationPhase { get; set; }
        public string WONumber { get; set; }
        public string WOName { get; set; }

        /// <summary>
        /// Joins the parts without null checks. ID "10" and Name "Cut" give "10 - Cut", and a null
        /// part becomes empty text. OperationDescription builds the same text, so keep both formats
        /// matching.
        /// </summary>
        public string IDAndName => ID + " - " + Name;
        public DateTime OperationDate { get; set; }
        public DateTime DueDate { get; set; }
        public string Comment { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// Searches the works order number and operation ID only; Name and Description are not
        /// searched.
        /// </summary>
        [JsonIgnore]
        public Func<Operation, string, bool> SearchFunction => (c, filter) => 
        Extensions.ContainedByCaseInsensitive(filter, new[] { c.WONumber, c.ID});


        /// <summary>
        /// We want to get the friendly name of the operation
        /// </summary>
        [JsonIgnore]
        public string OperationDescription
        {
            get
            {
                return $"{ID} - {Name}";
            }
        }
    }
}
