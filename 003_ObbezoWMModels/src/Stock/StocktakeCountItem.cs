/*
 * Represents one counted stock line in a stocktake: its bin, optional traceable item, expected and
 * selected quantities, and confirmation state. Each setter returns early on an unchanged value, so
 * change notifications fire only on real changes. Setting BinItem also notifies the bin ID, bin
 * name and validation bin members derived from it. Setting TraceableItem switches the line to a
 * direct traceable count, which changes the reported goods type and drops the serials-on-add
 * requirement. Search matches the stock item's name or code.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Under this data contract, only members marked DataMember or JsonProperty are serialized, so
    /// IsConfirmed, ViewImageCommand, GoodsType and FunctionType are left out.
    /// </summary>
    [DataContract]
    public class StocktakeCountItem : StockQuantityRecord, ISearchable<Models.Stock.StocktakeCountItem>, IAmendableStockSelection
    {
        #region  properties
        private long _StocktakeCountItemID;
        [DataMember]
        public long StocktakeCountItemID
        {
            get => _StocktakeCountItemID;
            set
            {
                if (_StocktakeCountItemID == value)
                    return;
                _StocktakeCountItemID = value;
                OnPropertyChanged(nameof(StocktakeCountItemID));
            }
        }

        private decimal _QuantityExpected;
        [DataMember]
        public decimal QuantityExpected
        {
            get => _QuantityExpected;
            set
            {
                // Decimal equality compares values, so changing 1.0 to 1.00 counts as no change
                // and raises no notification.
                if (Decimal.Equals(_QuantityExpected, value))
                    return;
                _QuantityExpected = value;
                OnPropertyChanged(nameof(QuantityExpected));
            }
        }

        private bool _isStockItemImageExist;
        [DataMember]
        public bool IsStockItemImageExist
        {
            get
            {
                return _isStockItemImageExist;
            }
            set
            {
                if (_isStockItemImageExist == value)
                    return;
                _isStockItemImageExist = value;
                OnPropertyChanged(nameof(IsStockItemImageExist));
            }
        }

        private ICommand _viewImageCommand;
        public ICommand ViewImageCommand
        {
            get
            {
                return _viewImageCommand;
            }
            set
            {
                if (Equals(_viewImageCommand, value))
                    return;
                _viewImageCommand = value;
                OnPropertyChanged(nameof(ViewImageCommand));
            }
        }

        /// <summary>
        /// The override only forwards to the base property so that it can carry DataMember and be
        /// serialized under the data contract.
        /// </summary>
        [DataMember]
        public override decimal QuantitySelected { get => base.QuantitySelected; set => base.QuantitySelected = value; }

        /// <summary>
        /// A match on either the item name or the item code is enough, so filter "ab" matches code
        /// "AB12". A missing StockItem or a null field is treated as empty text.
        /// </summary>
        [JsonIgnore]
        public Func<Models.Stock.StocktakeCountItem, string, bool> SearchFunction
            => (c, filter) => ((c.StockItem?.ItemName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || ((c.StockItem?.ItemCode ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0));

        
        /// <summary>
        /// Passes through the stock item's flag, so it needs StockItem to be set, and it raises no
        /// change notification of its own.
        /// </summary>
        public bool StockImageExists => StockItem.StockImageExists;
        private bool _IsConfirmed = false;
        public bool IsConfirmed
        {
            get => _IsConfirmed;
            set
            {
                if (_IsConfirmed == value)
                    return;
                _IsConfirmed = value;
                OnPropertyChanged(nameof(IsConfirmed));
            }
        }


        private GoodsTypes _GoodsType = GoodsTypes.StocktakeExistingStock;
        public override GoodsTypes GoodsType {
            get
            {
                // While a TraceableItem is set, the direct traceable type is reported;
                // otherwise the stored type is returned.
                return (IsDirectCountOnBatchItem ? GoodsTypes.StocktakeExistingStockDirectTraceable : _GoodsType);
            }
            // The setter stores the value even while a TraceableItem is set, and the stored type
            // is reported again once TraceableItem is cleared.
            set
            {
                if (_GoodsType == value)
                    return;
                _GoodsType = value;
                OnPropertyChanged(nameof(GoodsType));
            }
        }

        /// <summary>
        /// Defaults to Other until a caller assigns a function type.
        /// </summary>
        private FunctionTypes _FunctionType = FunctionTypes.Other;
        public override FunctionTypes FunctionType {
            get
            {
                return _FunctionType;
            }
            set
            {
                if (_FunctionType == value)
                    return;
                _FunctionType = value;
                OnPropertyChanged(nameof(FunctionType));
            }
        }


        /// <summary>
        /// These overrides point the base class's validation at this line's own bin.
        /// </summary>
        public override long ValidationBinItemID => BinItemID;
        public override BinItem ValidationBinItem => BinItem;

        /// <summary>
        /// These are get-only values derived from BinItem, written under short JSON names. They
        /// fall back to 0 and an empty name when no bin is set.
        /// </summary>
        [DataMember]
        [JsonProperty("bid")]
        public long BinItemID => BinItem?.BinItemID ?? 0;

        [DataMember]
        [JsonProperty("bnm")]
        public string BinName => BinItem?.Name ?? "";

        private BinItem _BinItem;
        [DataMember]
        [JsonProperty("bi")]
        public BinItem BinItem
        {
            get => _BinItem;
            set
            {
                if (Equals(_BinItem, value))
                    return;
                _BinItem = value;
                // Every member derived from the bin is notified along with BinItem itself, so
                // bindings on the ID and name refresh.
                OnPropertyChanged(nameof(ValidationBinItem));
                OnPropertyChanged(nameof(BinItemID));
                OnPropertyChanged(nameof(ValidationBinItemID));
                OnPropertyChanged(nameof(BinName));
                OnPropertyChanged(nameof(BinItem));
            }
        }


        private TraceableItem _TraceableItem;
        [DataMember]
        [JsonProperty("ti")]
        public TraceableItem TraceableItem
        {
            get => _TraceableItem;
            set
            {
                if (Equals(_TraceableItem, value))
                    return;
                _TraceableItem = value;
                // These three members are computed from TraceableItem, so they are re-notified
                // whenever it changes.
                OnPropertyChanged(nameof(IsDirectCountOnBatchItem));
                OnPropertyChanged(nameof(GoodsType));
                OnPropertyChanged(nameof(RequiresSerialsOnAdd));

                OnPropertyChanged(nameof(TraceableItem));
            }
        }

        [JsonIgnore]
        public bool IsDirectCountOnBatchItem => TraceableItem != null;

        [JsonIgnore]
        protected override bool RequiresSerialsOnAdd => base.RequiresSerialsOnAdd && !(IsDirectCountOnBatchItem);
        #endregion

    }
}
