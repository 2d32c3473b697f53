using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// Contains the information for a works order line in the database as well as the object that the api 
    /// returns as well.
    /// </summary>
    public class WorksOrderLine: IStockHydration, ISearchable<WorksOrderLine>
    {
        /// <summary>
        /// The reference to the works order header in the database for this works order, 
        /// this is duplicated like other lower level data to prevent requiring any join
        /// on a spare connection, to just figure some busniess fact out. It also simplifies
        /// a lot of operations not having to deal with nested objects in EF.
        /// </summary>
        #region Works Order Header Info
        /// <summary>
        /// The works order header identifier which this line is a part of
        /// </summary>
        [JsonProperty("woid")]
        public long WorksOrderID { get; set; }

        /// <summary>
        /// The friendly name of the works order this line is a part of.
        /// </summary>
        [JsonProperty("won")]
        public string WONumber { get; set; }
        #endregion
        /// <summary>
        /// The database identifier for this item, this is used as the primary key for 
        /// persistence and this order is used to identify it when it is posted back to the 
        /// serverside API for retrieval and updating.
        /// </summary>
        #region Works Order Line Info
        [JsonProperty("wolid")]
        public long WorksOrderLineID { get; set; }

        
        /// <summary>   
        /// The amount on this works order line that have been requested, this value is always
        /// based on the remote database and the updates we perform against it.
        /// </summary>
        [JsonProperty("q")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// The quantity allocated on this line
        /// </summary>
        [JsonProperty("aq")]
        public decimal AllocatedQuantity { get; set; }

        /// <summary>
        /// The quantity issued on this line
        /// </summary>
        [JsonProperty("iq")]
        public decimal IssuedQuantity { get; set; }

        /// <summary>
        /// A computed counter to check if the issued quantity remaining for a given works order line exists or not
        /// so that we dont have to do a subtraction in every loop of "if issued quantity = issued quantity which has
        /// been booked in." which is just confusing code honestly.
        /// </summary>
        [JsonIgnore]
        public decimal OutstandingQuantity { get {
                // Recomputed on every read and never serialized. For example, quantity 10,
                // allocated 3 and issued 2 give 5. Nothing clamps the result, so 10 - 8 - 4 gives
                // -2; test for remaining stock with > 0 rather than != 0.
                return Quantity - AllocatedQuantity - IssuedQuantity;
            } }

        /// <summary>
        /// Contains the issue date for this line, this is typically the same value as the parent
        /// works order, because all its operations are done from the one parent
        /// </summary>
        [JsonProperty("idate")]

        public DateTime? IssueDate { get; set; }

        /// <summary>
        /// The foreign key for the references stock item
        /// </summary>
        [JsonProperty("iid")]
        public long StockItemID { get; set; }

        /// <summary>
        /// The stock item tied to the StockItemID, if it is null then we should go and fetch it if
        /// we want to progress things with said object.
        /// </summary>
        [JsonProperty("si")]
        public StockItem StockItem { get; set; }

        /// <summary>
        /// A warehouse referenced by the allocation, because we have to take location into account now
        /// we need to know if we are going to allocate from every possible warehouse or whether to just 
        /// allocate from the one.
        /// 
        /// It is not to do with works order means that shows up, it is our local WM means that we need to work
        /// out which operation we want to run from.
        /// 
        /// One version will allocate anywhere, other will just allocate from the workstation we are currently on.
        /// </summary>
        [JsonProperty("wh")]
        public Warehouse Warehouse { get; set; }

        /// <summary>
        /// The types of line can be any one of these options. A component line is a stock item which is what we typically filter for.
        /// 
        /// Types can be reviewed in model SIWorksOrderLine property #8 on backend ERP web service source. 
        /// </summary>
        [JsonProperty("lt")]
        public LineTypes LineType { get; set; }

        #endregion

        /// <summary>
        /// This property will picks either be null as its only made if not null and we are tracing said item, as well as it exists in
        /// wherever the collection is stored so that we can serialize it.
        /// 
        /// The reciprocal function checks to see that we have selected this given one of our items and will add it into the traceable
        /// items collection using the selection handler on the collection view
        /// </summary>
        [JsonProperty("serial")]
        public ObservableCollection<TraceableItem> TraceableItems
        {
            // Has no initializer, so this stays null until it is assigned or read from "serial".
            // Check for null before adding items.
            get;
            set;
        }
        /// <summary>
        /// Both priority overrides live only on the device; they are never serialized and default
        /// to 0.
        /// </summary>
        [JsonIgnore]
        public long PickingPriorityOverride1
        {
            get; set;
        }

        [JsonIgnore]
        public long PickingPriorityOverride2
        {
            get; set;
        }

        /// <summary>
        /// Searches the works order number only. An empty filter matches every line, and a null
        /// WONumber throws when the search runs.
        /// </summary>
        [JsonIgnore]
        public Func<WorksOrderLine, string, bool> SearchFunction => (c, filter) => 
            c.WONumber.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;


        /// <summary>
        /// Our list of our types, this is now the source of truth for the workstation application
        /// </summary>
        public enum LineTypes
        {
            /// <summary>
            /// The explicit numbers are the stored value of each type, so renumbering changes what
            /// existing data means. There is no member for 0, so a line deserialised without "lt"
            /// gets an unnamed LineType of 0.
            /// </summary>
            Component = 1,
            NonStock = 2,
            Labour = 3,
            Machine = 4,
            Comment = 5,
            SubAssembly = 6,
            SubContract = 7 
        }
    }
}
