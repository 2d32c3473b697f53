using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// Contains the database and RESTful API fields captured for the works order heirarchy POCO object.
    /// </summary>
    public class WorksOrderFinishedItem : IStockHydration
    {
        /// <summary>
        /// Contains the database primary key in SQL Server which these records are mapped relative to
        /// </summary>
        public long WorksOrderFinishedItemID { get; set; }

        /// <summary>
        /// Contains the works order ID in the SQL Server database which this finished good record is based upon.
        /// </summary>
        public long SiWorksOrderID { get; set; }

        /// <summary>
        /// The works order number is returned so we can check to see if the originating works order that was backflushing for us, is the 
        /// works order number that we have booked it in against, if the works order number differs we need to do a works order change which
        /// is done after the goods in operation
        /// </summary>
        [JsonProperty("wn")]
        public string WONumber { get; set; }

        /// <summary>
        /// This is the sum of all quantities stored on each serial number which was booked in, this is so we can support
        /// multi serialisation for the basic works orders controller user experience as well as single serial, and multi serial
        /// works order goods ins.
        /// </summary>
        public decimal TotalQuantity { get; set; }

        /// <summary>
        /// The quantity we have booked in, it is either 0 or the TotalQuantity for basic operation
        /// </summary>
        public decimal BookedQuantity { get; set; }

        /// <summary>
        /// Quantity to book during the initial building of the availabble object, 
        /// it sets stuff up and gets the barcode requesting the serial numbers to be assigned to this
        /// works order good line if the item is assignable or goes straight to the goods in screen without the investment of scanning
        /// the serial number for the goods line received.
        /// 
        /// The reason why this concept of the booking quantity differing from the total quantity is shortages, if we have a shortage we
        /// dont want to have the full remaining quantity booked in, because that would lead to us needing two goods in operations to
        /// book in the remainder of the goods after we've let operators reduce their quantities and stores will want to decide on the
        /// unlikely chance the "Reduce to" quantity is the actual quantity made later.
        /// 
        /// We ordinarily reduce the quantity on one goods in line down because we are about to shut down works order operations.
        /// </summary>
        public decimal QuantityToBook { get; set; }
        /// <summary>
        /// These fields have no JsonProperty, so their C# names are the JSON keys, unlike short
        /// keys such as "wn" and "sud". Renaming one changes the payload. Absent values read as 0.
        /// </summary>
        public long WarehouseID { get; set; }
        /// <summary>
        /// Nothing in this class keeps StockItem and StockItemID in step, so when changing one, set
        /// the other too. StockItem can be null when only the ID arrived.
        /// </summary>
        public StockItem StockItem { get; set; }
        public long StockItemID { get; set; }

        /// <summary>
        /// Reads 0 when the payload has no bin item ID.
        /// </summary>
        public long BinItemID { get; set; }

        /// <summary>
        /// Wether or not the serial number does have an expiry date to capture.
        /// </summary>
        [JsonProperty("sud")]
        public bool IsSetUseByDateOnBookingIn { get; set; }

        /// <summary>
        /// Wether or not the finished good has serial numbers assigned to it that were being assigned for printing on the goods received notes from the print queue
        /// we could end up in a scenario where we have less serial numbers than the total quantity.
        /// 
        /// The user must have chosen to assign serial numbers to backfushes entries, and it has become too late for some reason to do so so therefore our user needs the
        /// ability to reduce the amount of lines that we attempt to book in correctly.
        /// </summary>
        [JsonProperty("preduce")]
        public bool PotentiallyNeedToReduceLines { get; set; }

        /// <summary>
        /// This will very very rarely happen, it also puts a lot of pressure and confusion on the users overall, however it is the case that
        /// we may have serial number records per works order that have exceeded the number of goods lines in total remaining.
        /// 
        /// This can be caused by the user in months of use assigning more than the original quantity to a goods line on the desktop
        /// </summary>
        [JsonProperty("premove")]
        public bool PotentiallyNeedToRemoveLines { get; set; }

        /// <summary>
        /// The received default use by date for the remaining items in the list
        /// </summary>
        [JsonProperty("ubd")]
        public DateTime DefaultUseByDate { get; set; }


        /// <summary>
        /// Settings for whether or not to geneate lables per batch, I believe this was the missing factor
        /// in the question of how we would determine if we still generate labels automatically for backflushes.
        /// </summary>
        [JsonProperty("lbb")]
        public bool IsLabelRequiredPerBatch { get; set; }

        /// <summary>
        /// How many labels we would like to generate for this given works order per transaction.
        /// </summary>
        [JsonProperty("lbr")]
        public int LabelQuantityOnGoodsReceived { get; set; }

        /// <summary>
        /// This value is computed so we can easily display it on the user interface without having to calc it ourselves.
        /// </summary>
        public String QuantityRemaining { get => $"{BookedQuantity}/{TotalQuantity}"; }
        /// <summary>
        /// Matched by its C# name in JSON and null when the payload omits it, so check before
        /// enumerating. Newtonsoft fills an IEnumerable&lt;T&gt; property with a List&lt;T&gt;.
        /// </summary>
        public IEnumerable<BackFlushTraceableItem> ComponentTraceableItems { get; set; }
    }
}
