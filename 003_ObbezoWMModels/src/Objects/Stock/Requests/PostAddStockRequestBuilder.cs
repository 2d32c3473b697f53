/*
 * Holds the bindable state for adding stock to a bin and turns it into a PostAddStockRequest. It
 * extends ReceiveListItem. Its overrides block quantity changes until a stock item is chosen and
 * skip server serial checks. They also require serials only when the stock item records numbers on
 * goods received. Each setter returns early on an equal value and otherwise raises
 * PropertyChanged, which the class also handles itself to refresh the derived flags. Reset clears
 * the selection, and CreateRequest copies the current state into a request.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    [DataContract]
    public class PostAddStockRequestBuilder : ReceiveListItem
    {
        /// <summary>
        /// Listens to its own changes so that picking a stock item or bin refreshes the derived
        /// flags. The stock it books in is new, so its serials are entered, not chosen from stock.
        /// </summary>
        public PostAddStockRequestBuilder() { GoodsType = GoodsTypes.Receipt; PropertyChanged += InternalIssue_PropertyChanged; }

        /// <summary>
        /// A BinName change also makes the setter raise BinNameSelected directly, so that
        /// notification fires twice for one BinName change.
        /// </summary>
        private void InternalIssue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StockItem) || e.PropertyName == nameof(BinName))
            {
                OnPropertyChanged(nameof(StockItemSelected));
                OnPropertyChanged(nameof(BinNameSelected));
            }
        }

        public bool BinNameSelected => !string.IsNullOrEmpty(BinName);

        private BinItem _BinItem;
        public BinItem BinItem
        {
            get => _BinItem;
            set { if (Equals(_BinItem, value)) { return; } _BinItem = value; OnPropertyChanged(); }
        }

        private string _BinName;
        public string BinName
        {
            get => _BinName;
            // The comparison is ordinal, so a change in case alone counts as a change.
            // BinNameSelected is raised before BinName, and the BinName event then reaches the
            // handler above.
            set { if (string.Equals(_BinName, value, System.StringComparison.Ordinal)) { return; } _BinName = value; OnPropertyChanged(nameof(BinNameSelected)); OnPropertyChanged(nameof(BinName)); }
        }

        private string _Reference;
        public string Reference
        {
            get => _Reference;
            set { if (string.Equals(_Reference, value, System.StringComparison.Ordinal)) { return; } _Reference = value; OnPropertyChanged(); }
        }

        private string _SecondReference;
        public string SecondReference
        {
            get => _SecondReference;
            set { if (string.Equals(_SecondReference, value, System.StringComparison.Ordinal)) { return; } _SecondReference = value; OnPropertyChanged(); }
        }

        private long _ComponentWarehouseID;
        public long ComponentWarehouseID
        {
            get => _ComponentWarehouseID;
            set { if (_ComponentWarehouseID == value) { return; } _ComponentWarehouseID = value; OnPropertyChanged(); }
        }

        private bool _IsIgnoreEnforcement;
        public bool IsIgnoreEnforcement
        {
            get => _IsIgnoreEnforcement;
            set { if (_IsIgnoreEnforcement == value) { return; } _IsIgnoreEnforcement = value; OnPropertyChanged(); }
        }

        private ShippingContainer _CurrentBox;
        public ShippingContainer CurrentBox
        {
            get => _CurrentBox;
            set { if (Equals(_CurrentBox, value)) { return; } _CurrentBox = value; OnPropertyChanged(); }
        }

        private bool _IsCloseAddFoundItemPageAfterConfirm { get; set; } = false;
        public bool IsCloseAddFoundItemPageAfterConfirm 
        { 
            get => _IsCloseAddFoundItemPageAfterConfirm; 
            set { if (_IsCloseAddFoundItemPageAfterConfirm == value) { return; } _IsCloseAddFoundItemPageAfterConfirm = value; OnPropertyChanged(); } 
        }

        /// <summary>
        /// With no stock item both quantity checks return false before the base rule is asked.
        /// </summary>
        public override bool CanIncreaseQuantity => StockItem != null && base.CanIncreaseQuantity;

        protected override bool CanDecreaseQuantity() => StockItem != null && base.CanDecreaseQuantity();

        /// <summary>
        /// Completes synchronously with true, so every entered serial passes with no server
        /// round-trip.
        /// </summary>
        protected override Task<bool> ServerValidateSerial(TraceableItem ti) => Task.FromResult(true);

        /// <summary>
        /// Serials are needed only when the base demands them and the stock item has
        /// RecordNosOnGoodsReceived set. A null stock item gives false.
        /// </summary>
        protected override bool RequiresSerialsOnAdd => base.RequiresSerialsOnAdd ? (StockItem?.RecordNosOnGoodsReceived ?? false) : false;

        /// <summary>
        /// Needs a positive quantity and a stock item. A traceable item then passes when serials
        /// are not required or when the serial quantities sum exactly to QuantitySelected. For
        /// example, with a quantity of 3 and required serials summing to 2 it is false. A null
        /// TraceableItems makes the sum null, which never equals the quantity.
        /// </summary>
        public bool CanPost => QuantitySelected > 0 && StockItem != null &&
                               ( !IsTraceable || ( IsTraceable && TraceableItems?.Sum(s => s.QuantitySelected) == QuantitySelected) || (IsTraceable && !RequiresSerialsOnAdd)
                               );

        private bool _IsIgnoreDefaultBinToUnspecified;

        [JsonIgnore]
        public bool IsIgnoreDefaultBinToUnspecified { 
            get => _IsIgnoreDefaultBinToUnspecified;
            set { if (_IsIgnoreDefaultBinToUnspecified == value) { return; } _IsIgnoreDefaultBinToUnspecified = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Clears only the bin item, the stock item, the base selection and the expected quantity.
        /// BinName, the references, CurrentBox and the flags keep their values.
        /// </summary>
        public void Reset()
        {
            BinItem = null;
            StockItem = null;
            ClearSelected();
            StockUnitExpectedQuantity = 0;
        }

        /// <summary>
        /// Starts as an empty list, so CreateRequest's ToList works before anything is assigned.
        /// </summary>
        protected List<TraceableItemBasic> _TraceableItemBasic = new List<TraceableItemBasic>();

        public List<TraceableItemBasic> TraceableItemBasics
        {
            get => _TraceableItemBasic;
            set { if (Equals(TraceableItemBasics, value)) { return; } _TraceableItemBasic = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// ToList gives the request its own lists, so later edits to the builder's lists do not
        /// reach it, but Box refers to the same CurrentBox object. BinItemID becomes 0 when no bin
        /// item is set.
        /// </summary>
        public PostAddStockRequest CreateRequest() =>
            new PostAddStockRequest
            {
                BinItemID = BinItem?.BinItemID ?? 0,
                StockItemID = StockItemID,
                BinName = BinName,
                QuantitySelected = QuantitySelected,
                TraceableItems = TraceableItems.ToList(),
                TraceableItemBasics = TraceableItemBasics.ToList(),
                Reference = Reference,
                SecondReference = SecondReference,
                Box = CurrentBox

            };
    }
}
