using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Newtonsoft.Json;
using System;

namespace Obbezo.WM.Models.WorksOrders
{
    public class WorksOrderBasic: ISearchable<WorksOrderBasic>
    {
        /// <summary>
        /// The id for the works order, this isnt actually used anywhere in the API beyond 
        /// this object serializing/deserializing
        /// </summary>
        public long WorksOrderID { get; set; }
        public string WONumber { get; set; }
        public string WOStatus { get; set; }

        /// <summary>
        /// This is the potentially null dateon the SOP api, If the database column accepts 
        /// nulls then we need this to accept null also
        /// </summary>
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// This is wether or not the order is workshop only
        /// </summary>
        public bool Picking { get; set; }

        /// <summary>
        /// This is whether or not the WOP uses the VBI feature, it may be unused legacy recorded here
        /// </summary>
        public bool IsContinuous { get; set; }

        /// <summary>
        /// Data for the finished goods is returned on the works order basic, the goods in of the works order should be 
        /// the same as the finished goods further in list structures.
        /// </summary>
        #region Finished Goods

        public long FGStockItemID { get; set; }
        public string FGItemCode { get; set; }
        public string FGItemName { get; set; }

        /// <summary>
        /// A method for getting the picking state based on the properties of the works order
        /// from the api, which tells us an item is partially picked when it:
        /// 
        /// - Has Picking set.
        /// - Has a WOStatus value of "Part Issued".
        /// 
        /// And this will return picked when the WOStatus is "Issued".
        /// </summary>
        [JsonIgnore]
        public PickStates PickState
        {
            get
            {
                // Order matters here. "Issued" is tested first, so an issued order reads Picked
                // even when Picking is set. The status must match exactly, including case, so
                // "issued" falls through. Picking alone gives Partial whatever the status, and a
                // null status with Picking false gives Unpicked.
                if (WOStatus == "Issued")
                {
                    return PickStates.Picked;
                }
                else if (Picking || WOStatus == "Part Issued")
                {
                    return PickStates.Partial;
                }
                else
                {
                    return PickStates.Unpicked;
                }
            }
        }

        #endregion

        /// <summary>
        /// An empty filter matches every order. WONumber, FGItemCode and FGItemName must not be
        /// null, because each is read whenever the fields before it fail to match, and a null one
        /// throws NullReferenceException.
        /// </summary>
        [JsonIgnore]
        public Func<WorksOrderBasic, string, bool> SearchFunction => (c, filter) =>
            c.WONumber.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
            || c.FGItemCode.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
            || !(c.FGItemName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0);
    }
}
