using CommunityToolkit.Mvvm.ComponentModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Runtime.Serialization;
#if MAUI
using NotifyPropertyChanged = CommunityToolkit.Mvvm.ComponentModel.ObservableObject;
#endif

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    // Grouping of BinItemSelections by StockItem i.e. a StockItem row in the AllocationScreen 
    // eg if a stock item has 2 allocations, we would expect there to be 3 BinItemSelections, one for each
    // allocation and another for the free stock - but we don't want to show all these seperately app - so
    // we group them into one BinItemSelectionGroup
    /// </summary>
    public class BinItemSelectionGroup : ObservableObject, ISearchable<BinItemSelectionGroup>
    {
        /// <summary>
        /// Create a BinItemSelectionGroup from a list of BinItemSelections
        /// </summary>
        public BinItemSelectionGroup(List<BinItemSelection> selections)
        {
            Selections = selections;
            //We need to listen to individual change events so we can update the Quantity and AllocationTypes properties
            foreach (var sel in Selections)
            {
                sel.PropertyChanged += Selection_PropertyChanged;
            }
        }


        public List<BinItemSelection> Selections { get; }

        /// <summary>
        /// Take the name of the stock item from the first selection
        /// </summary>
        public virtual string ItemName => StockItem?.ItemName;

        /// <summary>
        /// Take the code of the stock item the first selection
        /// </summary>
        public virtual string ItemCode => StockItem?.ItemCode;

        /// <summary>
        /// Take the stock item from the first selection e.g. all BinItemSelections within a group should be for the same stock item
        /// </summary>
        public StockItem StockItem => Selections.First().StockItem;

        /// <summary>
        /// Take the stock item ID from the first selection
        /// </summary>
        public long StockItemID => Selections.First().StockItemID;

        public string TargetBinName => Selections.First().TargetBinName;
        public bool InspectionRequiredBin => Selections.First().InspectionRequiredBin;

        public bool CatchWeightEnabled => Selections.First().StockItem.IsEnableCatchWeight;

        /// <summary>
        /// Take the shipping container icon from the first selection
        /// </summary>
        public virtual string ShippingContainerIcon => Selections.First().ShippingContainerIcon;

        /// <summary>
        /// Take the box number from the first selection
        /// </summary>
        public bool BoxVisible => Selections.First().BoxVisible;
        public string BoxNumber => Selections.First().PackageNumber;
        public string BoxSecondReference => Selections.First().BoxSecondReference;

        /// <summary>
        /// Sum the quantity requested from all BinItemSelections within the group
        /// </summary>
        public decimal QuantityRequested
        {
            get
            {
                return Selections.Sum(c => c.QuantityRequested);
            }
        }

        /// <summary>
        /// Take the works order line ID from the first selection
        /// </summary>
        public long WorksOrderLineID => Selections.First().WorksOrderLineID;

        bool _IsConfirmed;
        public bool IsConfirmed
        {
            get { return _IsConfirmed; }
            set
            {
                if (_IsConfirmed != value)
                {
                    _IsConfirmed = value;
                    OnPropertyChanged(nameof(IsConfirmed));
                }
            }
        }
        /// <summary>
        /// Get a comma seperated list of the allocation types for this stock item for use on the ListView row e.g. Manufacturing,Works Order
        /// </summary>
        public string AllocationTypes
        {
            get
            {
                if (Selections != null)
                {
                    var types = Selections.Where(c => c.QuantityRequested > 0 && c.Allocation != null).Select(c => c.Allocation.Type).Distinct().ToList();
                    if (Selections.Where(c => c.AllocationID == 0 && c.QuantityRequested > 0).Count() > 0)
                        types.Add("Free Stock");
                    return string.Join(", ", types.ToArray());
                }
                return "";
            }
        }

        /// <summary>
        /// Should this group show for a particular search filter - for the ListView search box on the SearchOptionsPage
        /// </summary>
        [JsonIgnore]
        public virtual Func<BinItemSelectionGroup, string, bool> SearchFunction =>
            (c, filter) =>
            {
                var bDescriptionMatch = (c.StockItem.ItemName?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
                var bCodeMatch = (c.StockItem.ItemCode??"").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;

                return bDescriptionMatch || bCodeMatch;
            };

        [JsonProperty("qs")]
        [DataMember]
        public virtual decimal QuantitySelected
        {
            get => _QuantitySelected;
            set
            {
                if (decimal.Equals(_QuantitySelected, value)) return;
                _QuantitySelected = value;
                OnPropertyChanged(nameof(DecreaseQuantityCommand));
                OnPropertyChanged(nameof(QuantitySelected));
                IsConfirmed = _QuantitySelected > 0 ? true : false;
            }
        }

        public virtual bool CanIncreaseQuantity => true;

        private void Selection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(QuantityRequested));
            OnPropertyChanged("AllocationTypes");
        }

        TextDecorations _TextDecorations;
        [JsonIgnore]
        public TextDecorations TextDecorations
        {
            get => _TextDecorations;
            set
            {
                if (_TextDecorations == value) return;
                _TextDecorations = value;
                OnPropertyChanged(nameof(TextDecorations));
            }
        }

        private decimal _QuantitySelected;
        private RelayCommand _increaseQuantity;

        public ICommand IncreaseQuantityCommand
        {
            get
            {
                if (_increaseQuantity is null)
                {
                    _increaseQuantity = new RelayCommand(
                      execute: async (item) =>
                      {
                          if (item is Barcode) StockItem.ItemCanTapHandler.AlreadyScanned = true;
                          if (item is null && StockItem != null && await StockItem.ItemCanTapHandler.CanTapSelection(StockItem))
                              QuantitySelected++;
                      },
                      canExecute: item => CanIncreaseQuantity,
                      propertyChangedSender: this);
                }

                return _increaseQuantity;
            }
        }

        protected virtual bool CanDecreaseQuantity()
            => QuantitySelected > 0;

        private RelayCommand _decreaseQuantity;

        public ICommand DecreaseQuantityCommand
        {
            get
            {
                if (_decreaseQuantity is null)
                {
                    _decreaseQuantity = new RelayCommand(
                      execute: () => QuantitySelected--,
                      canExecute: CanDecreaseQuantity,
                      propertyChangedSender: this);
                }

                return _decreaseQuantity;
            }
        }


        private RelayCommand _changeQuantity;

        public ICommand ChangeQuantityCommand
        {
            get
            {
                if (_changeQuantity is null)
                    _changeQuantity = new RelayCommand(
                        execute:
                        async () => { },
                        canExecute: () => CanIncreaseQuantity,
                        propertyChangedSender: this);

                return _changeQuantity;
            }
        }

    }
}
