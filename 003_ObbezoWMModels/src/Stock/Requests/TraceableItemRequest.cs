/*
 * Describes one traceable item (a batch or serial held in a bin) with its quantities, dates, box
 * and source links, plus a set of batch attributes. The list constructor turns product group
 * attribute definitions into editable attribute entries. The parameterless constructor leaves
 * every property at its default.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obbezo.WM.Models.Stock.Requests
{
    public class TraceableItemRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TraceableItemRequest" /> class.
        /// </summary>
        public TraceableItemRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceableItemRequest" /> class.
        /// </summary>
        public TraceableItemRequest(List<ProductGroupBatchAttribute> productGroupBatchAttributes) : this()
        {
            // A null list leaves TraceItemBatchAttributes null instead of empty, so readers of
            // that property must allow for null.
            if (productGroupBatchAttributes != null)
            {
                TraceItemBatchAttributes = new ObservableCollection<TraceItemBatchAttribute>();

                foreach (var productGroupBatchAttribute in productGroupBatchAttributes)
                {
                    // Value starts as a copy of DefaultValue, so each entry begins pre-filled: a
                    // product group attribute titled Colour with default Red yields an entry whose
                    // Title is Colour and whose DefaultValue and Value are both Red.
                    var attribute = new TraceItemBatchAttribute
                    {
                        Title = productGroupBatchAttribute.Title,
                        DefaultValue = productGroupBatchAttribute.DefaultValue,
                        Value = productGroupBatchAttribute.DefaultValue,
                        IsCompulsory = productGroupBatchAttribute.IsCompulsory
                    };

                    TraceItemBatchAttributes.Add(attribute);
                }
            }
        }

        public long TraceableBinItemID { get; set; }

        public long TraceableItemID { get; set; }

        public string IdentificationNo { get; set; }

        public long BinAllocationPriority { get; set; }

        public int TraceableItemStatusID { get; set; }

        public BinItem CurrentBinItem { get; set; }

        public decimal QuantitySelected { get; set; }

        public TraceableType TraceableTypeEnum { get; set; }

        public decimal QuantityAllocated { get; set; }

        public decimal QuantityReserved { get; set; }

        public decimal QuantityAvailable { get; set; }

        public decimal QuantityPicked { get; set; }

        public System.DateTime? SellByDate { get; set; }

        public System.DateTime? UseByDate { get; set; }

        public string AlternateReference { get; set; }

        public System.DateTime? ReceiptDate { get; set; }

        public long BoxID { get; set; }

        public string BoxNumber { get; set; }

        public decimal BoxQuantity { get; set; }

        public long ForeignID { get; set; }

        public long SourceWorksOrderID { get; set; }

        public long ObbezoAllocationLineID { get; set; }
        
        public bool ShowAttributesOverride { get; set; }

        /// <summary>
        /// Filled only by the list constructor or by direct assignment; ObservableCollection raises
        /// change events as entries are added or removed.
        /// </summary>
        public ObservableCollection<TraceItemBatchAttribute> TraceItemBatchAttributes { get; set; }
    }
}
