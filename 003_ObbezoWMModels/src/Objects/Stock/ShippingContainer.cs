using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock;

/// <summary>
/// Raises PropertyChanged by hand. Each setter returns early on an equal value, so a repeated
/// assignment raises nothing.
/// </summary>
public class BinAndShippingContainerDestination : INotifyPropertyChanged
{
    private long _binItemId;
    private string _binName;
    private long _warehouseId;
    private string _warehouseName;
    private ShippingContainer _shippingContainer;

    public event PropertyChangedEventHandler PropertyChanged;

    public long BinItemID
    {
        get => _binItemId;
        set
        {
            if (_binItemId == value) return;
            _binItemId = value;
            OnPropertyChanged(nameof(BinItemID));
        }
    }

    public string BinName
    {
        get => _binName;
        set
        {
            // Ordinal comparison, so a change of letter case alone counts as a change and
            // notifies.
            if (string.Equals(_binName, value, StringComparison.Ordinal)) return;
            _binName = value;
            OnPropertyChanged(nameof(BinName));
        }
    }

    public long WarehouseID
    {
        get => _warehouseId;
        set
        {
            if (_warehouseId == value) return;
            _warehouseId = value;
            OnPropertyChanged(nameof(WarehouseID));
        }
    }

    public string WarehouseName
    {
        get => _warehouseName;
        set
        {
            if (string.Equals(_warehouseName, value, StringComparison.Ordinal)) return;
            _warehouseName = value;
            OnPropertyChanged(nameof(WarehouseName));
        }
    }

    public ShippingContainer ShippingContainer
    {
        get => _shippingContainer;
        set
        {
            // ShippingContainer does not override Equals, so only reassigning the same instance is
            // skipped, and an equal copy still notifies.
            if (Equals(_shippingContainer, value)) return;
            _shippingContainer = value;
            OnPropertyChanged(nameof(ShippingContainer));
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Serialised with short JSON keys. Properties marked JsonIgnore are view state or derived values
/// and are left out of the JSON.
/// </summary>
public class ShippingContainer : ObservableObject
{
    private string _number;
    private string _secondReference;
    private ShippingContainerType _shippingContainerType;
    private bool _isSelected;
    private decimal _quantitySelected;
    private string _description;
    private string _note;
    private long _shippingContainerID;
    private bool _isNumerSet;
    private long _stockItemID;
    private long _binItemID;
    private long _traceableItemID;
    private decimal _height;
    private decimal _length;
    private decimal _width;
    private decimal _weight;
    private bool _isUnusual;
    private string _currentBinName;
    private long _sopOrderReturnID;
    private long _sopDespatchReceiptID;
    private bool _isLabelPrinted;
    private bool _isClosed;
    private IEnumerable<BinItemSelection> _items;
    private RelayCommand _increaseQuantity;
    private RelayCommand _decreaseQuantity;

    /// <summary>
    /// A number that identifies how items have been grouped together. No significance is given to this number other than to be used to identify where items have originated from
    /// </summary>
    [JsonProperty("n")]
    public string Number
    {
        get => _number;
        set
        {
            // Ordinal comparison, so changing "box1" to "BOX1" is a change. Every setter here
            // skips equal values, so a repeat assignment raises nothing.
            if (string.Equals(_number, value, StringComparison.Ordinal)) return;

            _number = value;
            OnPropertyChanged(nameof(Number));
        }
    }


    /// <summary>
    /// A second number for each shipping container
    /// </summary>
    [JsonProperty("sr")]
    public string SecondReference
    {
        get => _secondReference;
        set
        {
            if (string.Equals(_secondReference, value, StringComparison.Ordinal)) return;

            _secondReference = value;
            // HasSecondReference is derived from this field and has no setter of its own. It must
            // be announced here, or bindings keep the old value.
            OnPropertyChanged(nameof(HasSecondReference));
            OnPropertyChanged(nameof(SecondReference));
        }
    }

    /// <summary>
    /// Null and empty both count as no second reference, but whitespace counts as one.
    /// </summary>
    [JsonIgnore]
    public bool HasSecondReference => !string.IsNullOrEmpty(SecondReference);


    /// <summary>
    /// Defines the type of shippting container, box, bag, jiffy bag, kilerner, pallet, case or loose
    /// </summary>
    [JsonProperty("sc")]
    public ShippingContainerType ShippingContainerType
    {
        get => _shippingContainerType;
        set
        {
            if (_shippingContainerType == value) return;

            _shippingContainerType = value;
            // The icon is derived from the type, so it is announced along with it.
            OnPropertyChanged(nameof(ShippingContainerIcon));
            OnPropertyChanged(nameof(ShippingContainerType));
        }
    }

    /// <summary>
    /// Computed on each read from the current type, with nothing cached.
    /// </summary>
    [JsonIgnore]
    public string ShippingContainerIcon => MaterialIcons.ShippingConainterIcon(this.ShippingContainerType);


    /// <summary>
    /// Indicator that the current box is selected by the user to put items into
    /// </summary>
    [JsonIgnore]
    public bool IsSelected
    {
        // Selection is view state only and is not serialised.
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;

            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
    
    /// <summary>
    /// The quantity to be packed into the current box
    /// </summary>
    [JsonProperty("q")]
    public decimal QuantitySelected
    {
        get => _quantitySelected;
        set
        {
            // decimal.Equals ignores scale, so 2 and 2.00 compare equal and raise nothing.
            if (decimal.Equals(_quantitySelected, value)) return;

            _quantitySelected = value;
            // CanDecreaseQuantity reads this value, so the decrease command is announced as
            // changed whenever the value moves.
            OnPropertyChanged(nameof(DecreaseQuantityCommand));
            OnPropertyChanged(nameof(QuantitySelected));
        }
    }

    /// <summary>
    /// User defined description for the shipping container to identify the purpose of the container
    /// </summary>
    [JsonProperty("d")]
    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, StringComparison.Ordinal)) return;

            _description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    /// <summary>
    /// A note for the despatch of the goods in the shipping container
    /// </summary>
    [JsonProperty("nt")]
    public string Note
    {
        get => _note;
        set
        {
            if (string.Equals(_note, value, StringComparison.Ordinal)) return;

            _note = value;
            OnPropertyChanged(nameof(Note));
        }
    }


    /// <summary>
    /// Identifies the shipping container within the database
    /// </summary>
    [JsonProperty("pid")]
    public long ShippingContainerID
    {
        get => _shippingContainerID;
        set
        {
            if (_shippingContainerID == value) return;

            _shippingContainerID = value;
            OnPropertyChanged(nameof(ShippingContainerID));
        }
    }

    /// <summary>
    /// Indicates if the <see cref="SecondReference"/> has been set or if it was read from the barcode will be set to true. This allows the feature to read the barcode and to have it populate the second reference field without having to read it for each item added to the box
    /// </summary>
    [JsonProperty("is")]
    public bool IsNumerSet
    {
        get => _isNumerSet;
        set
        {
            if (_isNumerSet == value) return;

            _isNumerSet = value;
            OnPropertyChanged(nameof(IsNumerSet));
        }
    }

    /// <summary>
    /// Stock item ID in the database used removed once the shipping container is part of a bin item (is a foreign key to <see cref="BinItem" />)
    /// </summary>
    [JsonProperty("st")]
    public long StockItemID
    {
        get => _stockItemID;
        set
        {
            if (_stockItemID == value) return;
            _stockItemID = value;
            OnPropertyChanged(nameof(StockItemID));
        }
    }

    /// <summary>
    /// When the shipping container has items in the box this is a foreign key to the bin item that the items are in
    /// </summary>
    [JsonProperty("bin")]
    public long BinItemID
    {
        get => _binItemID;
        set
        {
            if (_binItemID == value) return;
            _binItemID = value;
            OnPropertyChanged(nameof(BinItemID));
        }
    }

    /// <summary>
    /// Foreign key to record of the shipping container within the shipping container master file
    /// </summary>
    [JsonProperty("ti")]
    public long TraceableItemID
    {
        get => _traceableItemID;
        set
        {
            if (_traceableItemID == value) return;

            _traceableItemID = value;
            OnPropertyChanged(nameof(TraceableItemID));
        }
    }

    /// <summary>
    /// Gets or sets the height of the box in millimetres
    /// </summary>
    [JsonProperty("h")]
    public decimal Height
    {
        get => _height;
        set
        {
            // Dimensions and weight accept any decimal, and no sign or range is checked here.
            if (decimal.Equals(_height, value)) return;
            _height = value;
            OnPropertyChanged(nameof(Height));
        }
    }

    /// <summary>
    /// Gets or sets the length of the box in millimetres
    /// </summary>
    [JsonProperty("l")]
    public decimal Length
    {
        get => _length;
        set
        {
            if (decimal.Equals(_length, value)) return;
            _length = value;
            OnPropertyChanged(nameof(Length));
        }
    }

    /// <summary>
    /// Gets or sets the width of the box in millimetres
    /// </summary>
    [JsonProperty("wi")]
    public decimal Width
    {
        get => _width;
        set
        {
            if (decimal.Equals(_width, value)) return;
            _width = value;
            OnPropertyChanged(nameof(Width));
        }
    }

    /// <summary>
    /// Gets or sets the weight of the box in kilograms
    /// </summary>
    [JsonProperty("we")]
    public decimal Weight
    {
        get => _weight;
        set
        {
            if (decimal.Equals(_weight, value)) return;
            _weight = value;
            OnPropertyChanged(nameof(Weight));
        }
    }

    /// <summary>
    /// Gets or sets if the dimension of the box is within normal bouderies for the type of box
    /// </summary>
    [JsonProperty("u")]
    public bool IsUnusual
    {
        get => _isUnusual;
        set
        {
            if (_isUnusual == value) return;
            _isUnusual = value;
            OnPropertyChanged(nameof(IsUnusual));
        }
    }

    /// <summary>
    /// The current bin name the box is within legacy for return and despatch the box may need to be returned to the bin it came from
    /// </summary>
    [JsonProperty("cb")]
    public string CurrentBinName
    {
        get => _currentBinName;
        set
        {
            if (string.Equals(_currentBinName, value, StringComparison.Ordinal)) return;
            _currentBinName = value;
            OnPropertyChanged(nameof(CurrentBinName));
        }
    }

    /// <summary>
    /// Identifies the sales return that the box contains goods from. Foreign key to SOP Order Return Sort ID
    /// </summary>
    [JsonProperty("soid")]
    public long SOPOrderReturnID
    {
        get => _sopOrderReturnID;
        set
        {
            if (_sopOrderReturnID == value) return;
            _sopOrderReturnID = value;
            OnPropertyChanged(nameof(SOPOrderReturnID));
        }
    }

    /// <summary>
    /// Identifies the despatch reciept that the box contains goods from. Foreign key to SOP Despatch Reciept Sort ID
    /// </summary>
    [JsonProperty("drid")]
    public long SOPDespatchReceiptID
    {
        get => _sopDespatchReceiptID;
        set
        {
            if (_sopDespatchReceiptID == value) return;
            _sopDespatchReceiptID = value;
            OnPropertyChanged(nameof(SOPDespatchReceiptID));
        }
    }

    /// <summary>
    /// Set to true if the label has been printed
    /// </summary>
    [JsonProperty("islp")]
    public bool IsLabelPrinted
    {
        get => _isLabelPrinted;
        set
        {
            if (_isLabelPrinted == value) return;
            _isLabelPrinted = value;
            OnPropertyChanged(nameof(IsLabelPrinted));
        }
    }

    /// <summary>
    /// Has the box been closed, if the box is closed users cannot scan items into the box
    /// </summary>
    [JsonProperty("ic")]
    public bool IsClosed
    {
        get => _isClosed;
        set
        {
            if (_isClosed == value) return;
            _isClosed = value;
            OnPropertyChanged(nameof(IsClosed));
        }
    }
    
    /// <summary>
    /// List of items that the box contains
    /// </summary>
    [JsonProperty("its")]
    public IEnumerable<BinItemSelection> Items
    {
        get => _items;
        set
        {
            // Unless the sequence type overrides Equals, this compares references. Adding to or
            // removing from the same collection raises nothing, so ContentsList only refreshes
            // when a new sequence is assigned.
            if (Equals(_items, value)) return;

            _items = value;
            // ContentsList is built from Items, so it is announced along with them.
            OnPropertyChanged(nameof(ContentsList));
            OnPropertyChanged(nameof(Items));
        }
    }


    /// <summary>
    /// A non serialized property that creates a list of the contents of the box for use in a list view
    /// </summary>
    [JsonIgnore]
    public string ContentsList
    {
        get
        {
            // Null and empty Items both display "-".
            if (Items == null)
                return "-";

            // The "0.#" format drops a zero fraction and keeps at most one decimal, so 3 shows as
            // "3" and 2.46 as "2.5".
            var itemStrings = Items.Select(c => $"{c.ItemCode} ({c.QuantitySelected:0.#})");
            // Shows at most five lines. Seven items give five lines then " + 2 more", and exactly
            // five items show all five. Items is enumerated several times here, so a lazy sequence
            // reruns its query on each pass.
            var itemsString = itemStrings.Count() > 5
                ? $"{string.Join(Environment.NewLine, [.. itemStrings.Take(5)])}{Environment.NewLine} + {itemStrings.Count() - 5} more"
                : itemStrings.Count() == 0
                    ? "-"
                    : string.Join(Environment.NewLine, [.. itemStrings]);

            return itemsString;
        }
    }

    /// <summary>
    /// Increases <see cref="QuantitySelected" /> by one
    /// </summary>
    public ICommand IncreaseQuantityCommand => _increaseQuantity ??= new RelayCommand(async item =>
    {
        // The command is created on first read and reused after that. It can always execute, with
        // no upper limit, and each run adds exactly one.
        QuantitySelected += 1;
    }, item => true, this);

    /// <summary>
    /// Decreases <see cref="QuantitySelected" /> by one
    /// </summary>
    public ICommand DecreaseQuantityCommand => _decreaseQuantity ??= new RelayCommand(() =>
    {
        // CanDecreaseQuantity is passed as the can-execute check, and by default it requires
        // QuantitySelected above zero.
        QuantitySelected -= 1;
    }, CanDecreaseQuantity, this);

    /// <summary>
    /// Can be overridden if the parent view model wants to conditionally change the way the decrease function works.
    /// </summary>
    protected virtual bool CanDecreaseQuantity()
    {
        // A delegate to a virtual method dispatches to the override, so a subclass changes the
        // command's check without replacing the command.
        return QuantitySelected > 0;
    }
}
