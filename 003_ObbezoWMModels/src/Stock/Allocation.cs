using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Represents an allocation from Sage API, with the fields we are persisting into the SQLite database.
    /// </summary>
    public class Allocation
    {
        /// <summary>
        /// The default identifier for objects created by our platform/system.
        /// </summary>
        public long AllocationID { get; set; }


        /// <summary>
        /// The Quantity in Stock Units that we have allocated. Changed as of Squid build upwards
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Display text only. [Ignore] keeps it out of the SQLite table and JsonIgnore keeps it out
        /// of JSON; it is rebuilt from AllocationType on each read.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string Type
        {
            get
            {
                switch (AllocationType)
                {
                    // These five show the enum name unchanged, for example "SOP", so renaming one
                    // of them changes the displayed text.
                    case AllocationTypes.Stock:
                    case AllocationTypes.SOP:
                    case AllocationTypes.POP:
                    case AllocationTypes.BOM:
                    case AllocationTypes.Manual:
                        {
                            return AllocationType.ToString();
                        }

                    case AllocationTypes.Unset: return "";
                    case AllocationTypes.StockTransfer: return "Stock Transfer";
                    case AllocationTypes.SMCaseStock: return "Case Stock";
                    case AllocationTypes.SMCaseUsedParts: return "Case Used Part";
                    case AllocationTypes.WorksOrder: return "Works Order";
                    case AllocationTypes.Kit: return "Kit Item";
                    case AllocationTypes.JobCosting: return "Job Item";
                    case AllocationTypes.HireManager: return "Hire Item";
                }

                // Reached for any value without a case, such as 5 or 99 cast to the enum, so
                // unknown types show as empty text, just like Unset.
                return "";

            }
        }

        /// <summary>
        /// The types of allocation, including manual allocations.
        /// </summary>
        public enum AllocationTypes
        {
            Stock,
            SOP,
            POP,
            BOM,
            Manual,
            /// <summary>
            /// Stock to Manual are 0 to 4. Unset jumps to 100 and the later members count on from
            /// it, so StockTransfer is 101 and HireManager is 107. Adding members anywhere but the
            /// end shifts stored values. A new Allocation defaults to Stock, not Unset.
            /// </summary>
            Unset = 100,
            StockTransfer,
            SMCaseStock,
            SMCaseUsedParts,
            WorksOrder,
            Kit,
            JobCosting,
            HireManager
        }

        /// <summary>
        /// The description of the associated event that caused the Quantity to be allocated
        /// </summary>
        public string Description { get; set; }


        /// <summary>
        /// Some text that allows us to reference something above and beyond the unique id for it.
        /// 
        /// For example, a Sales Order and Service Management Case number can be references.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Contains other references for allocations, often for investigating the allocation itself
        /// </summary>
        public string SecondReference { get; set; }

        /// <summary>
        /// The effective date of the allocation
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// The type of allocation
        /// </summary>
        public AllocationTypes AllocationType { get; set; }
    }
}
