/*
 * Holds one label-printing request that is both bound to a Xamarin.Forms screen and serialized,
 * through DataContract members and short Newtonsoft JSON names, to describe what to print. Every
 * setter ignores an equal value and otherwise raises PropertyChanged for itself and, where they
 * depend on it, for the derived display and command properties. For traceable items the label
 * count in Quantity is kept a whole multiple of SingleQuantityMultiple or QuantityMultiple, and
 * the setters for SingleLabel, IsLabelRequiredPerBatch and LabelQuantityOnGoodsReceived can
 * reshape it. The increase and decrease commands step Quantity through its setter, so each step is
 * rounded the same way, and LabelQuantityDescription turns the current state into text.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

using System.Windows.Input;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
  /// <summary>
  /// Marking the class as a data contract makes serialization opt-in, so only members carrying
  /// DataMember, or for JSON a JsonProperty, are written out.
  /// </summary>
  [DataContract()]
  public class PrintLabelRequest : INotifyPropertyChanged
  {
    /// <summary>
    /// Leaves every field at its initializer, so QuantityMultiple starts at 1 and the cached
    /// SingleQuantityMultiple stays unset until it is first read.
    /// </summary>
    public PrintLabelRequest()
    {

    }

    /// <summary>
    /// Members after StockTransfer take implicit values counting on from 7, so DespatchPackingBoxes
    /// is 8 and WorksOrderFinishedItemLabel is 21; inserting or reordering names changes the value
    /// of every later member.
    /// </summary>
    public enum SourceType
    {
      StockItem = 0,
      POReceipt = 1,
      SOPDespatch = 2,
      StockTransferDespatch = 3,
      Kit = 4,
      WorksOrderBookIn = 5,
      WorksOrderPicking = 6,
      StockTransfer = 7,
      DespatchPackingBoxes,
      General,
      GoodsOut_Despatch,
      GoodsOut_Pick,
      Locations,
      Orders,
      POL,
      POP,
      SalesOrder,
      SalesOrderPackingList,
      ShippingContainer,
      StockJournal,
      WorksOrder,
      WorksOrderFinishedItemLabel
    }

    /// <summary>
    /// Starts at 1 so that, before anything is assigned, the rounding in the Quantity setter has a
    /// non-zero divisor.
    /// </summary>
    private int quantityMultiple = 1;
    private SourceType source;
    private string stockItemCode;
    private long foreignID;
    private string storeID;
    private long sopOrderReturnID;
    ShippingContainerType shippingContainerType;
    private string sessionGuid;
    private decimal stockQuantitySelected;
    /// <summary>
    /// Backing store for Quantity; SetLabelQuantity and the LabelQuantityOnGoodsReceived setter
    /// write it directly, which skips the setter's rounding and its change notices.
    /// </summary>
    int _Quantity;
    private long customerID;

    private long warehouseID;
    private string printerName;
    private bool suppressSendToPrinter;
    private List<LabelTraceInfo> serials;
    private bool isTraceable;
    private TraceableType traceableType;

    private bool autoGenerateNo = false;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      // With no subscribers the event is null and nothing is raised.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// One serial or batch entry to label: identification number, quantity and trace type go to
    /// both serializers under short names, while the dates and batch attributes carry only JSON
    /// names and are left out by a data-contract serializer.
    /// </summary>
    [DataContract]
    public class LabelTraceInfo
    {
      [JsonProperty(PropertyName = "id")]
      [DataMember]
      public string IdentificationNo { get; set; }

      [JsonProperty(PropertyName = "q")]
      [DataMember]
      public decimal Quantity { get; set; }


      [JsonProperty(PropertyName = "tt")]
      [DataMember]
      public Models.Stock.TraceableType TraceableType { get; set; }

      [JsonProperty("sbd")]
      public DateTime? SellByDate { get; set; }

      [JsonProperty("ubd")]
      public DateTime? UseByDate { get; set; }

      [JsonProperty("Attr")]
      public IEnumerable<TraceItemBatchAttribute> TraceItemBatchAttributes { get; set; }
    }


    List<LabelDefinition> labels;
    /// <summary>
    /// The chosen override label; OverrideLabelID mirrors its LabelDefinitionID so that only the ID
    /// needs to be serialized.
    /// </summary>
    LabelDefinition _OverrideLabel;
    private long overrideLabelID;
    /// <summary>
    /// Null marks the value as not yet computed by the SingleQuantityMultiple getter.
    /// </summary>
    private int? _SingleQuantityMultiple;
    private bool _SingleLabel;
    [IgnoreDataMember]
    private bool _IsLabelRequiredPerBatch;
    [IgnoreDataMember]
    private int _LabelQuantityOnGoodsReceived;
    private string description;
    private string detail;
    private string targetBinName;
    [IgnoreDataMember]
    ICommand _increaseQuantity;
    [IgnoreDataMember]
    ICommand _decreaseQuantity;
    private string documentNo;
    private string customerAccountNo;
    private string customerName;
    private decimal qtyToPick;
    [IgnoreDataMember]
    string _LabelQuantityDescription = "";

    [DataMember(), JsonPropertyAttribute("s")]
    public SourceType Source
    {
      get { return source; }
      set
      {
        if (source == value)
          return;
        source = value;
        OnPropertyChanged(nameof(Source));
      }
    }

    [DataMember(), JsonPropertyAttribute("sc")]
    public string StockItemCode
    {
      get { return stockItemCode; }
      set
      {
        // Ordinal comparison, here and in the other string setters, means values that differ only
        // in case count as a change and raise a notice.
        if (String.Equals(stockItemCode, value, StringComparison.Ordinal))
          return;
        stockItemCode = value;
        OnPropertyChanged(nameof(StockItemCode));
      }
    }

    [DataMember(), JsonPropertyAttribute("fid")]
    public long ForeignID
    {
      get { return foreignID; }
      set
      {
        if (foreignID == value)
          return;
        foreignID = value;
        OnPropertyChanged(nameof(ForeignID));
      }
    }

    [DataMember(), JsonPropertyAttribute("sid")]
    public string StoreID
    {
      get { return storeID; }
      set
      {
        if (String.Equals(storeID, value, StringComparison.Ordinal))
          return;
        storeID = value;
        OnPropertyChanged(nameof(StoreID));
      }
    }

    [DataMember(), JsonPropertyAttribute("soid")]
    public long SOPOrderReturnID
    {
      get { return sopOrderReturnID; }
      set
      {
        if (sopOrderReturnID == value)
          return;
        sopOrderReturnID = value;
        OnPropertyChanged(nameof(SOPOrderReturnID));
      }
    }

    [DataMember(), JsonPropertyAttribute("sct")]
    public ShippingContainerType ShippingContainerType
    {
      get { return shippingContainerType; }
      set
      {
        if (shippingContainerType == value)
          return;
        shippingContainerType = value;
        OnPropertyChanged(nameof(ShippingContainerType));
      }
    }

    [DataMember(), JsonPropertyAttribute("sg")]
    public string SessionGuid
    {
      get { return sessionGuid; }
      set
      {
        if (String.Equals(sessionGuid, value, StringComparison.Ordinal))
          return;
        sessionGuid = value;
        OnPropertyChanged(nameof(SessionGuid));
      }
    }

    [DataMember(), JsonPropertyAttribute("sqs")]
    public decimal StockQuantitySelected
    {
      get { return stockQuantitySelected; }
      set
      {
        // Decimal equality compares values, so 1.0 and 1.00 count as unchanged and raise no
        // notice; QtyToPick behaves the same way.
        if (Decimal.Equals(stockQuantitySelected, value))
          return;
        stockQuantitySelected = value;
        OnPropertyChanged(nameof(StockQuantitySelected));
      }
    }

    [DataMember(), JsonPropertyAttribute("q")]
    public int Quantity
    {
      get { return _Quantity; }
      set
      {
        if (_Quantity == value)
          return;
        _Quantity = value;

        // These notices go out before any rounding, so a listener that reads Quantity now sees the
        // unrounded value; the rounded value is announced again below.
        OnPropertyChanged(nameof(SingleQuantityMultiple));
        OnPropertyChanged(nameof(LabelQuantityDescription));
        OnPropertyChanged(nameof(IncreaseQuantityCommand));
        OnPropertyChanged(nameof(DecreaseQuantityCommand));
        OnPropertyChanged(nameof(Quantity));
        // Traced requests keep Quantity a whole multiple by rounding down: with SingleLabel off
        // and QuantityMultiple 3, setting 7 leaves 6 and setting 2 leaves 0. The multiple used
        // must be non-zero here, as it is the divisor.
        if (IsTraceable)
        {
          if (SingleLabel)
          {
            // SingleQuantityMultiple may be computed and cached here, or by a listener of the
            // notices above, from the value just stored before rounding.
            _Quantity = _Quantity - (_Quantity % SingleQuantityMultiple);

            OnPropertyChanged(nameof(SingleQuantityMultiple));
            OnPropertyChanged(nameof(LabelQuantityDescription));
            OnPropertyChanged(nameof(IncreaseQuantityCommand));
            OnPropertyChanged(nameof(DecreaseQuantityCommand));
            OnPropertyChanged(nameof(Quantity));
          }
          else
          {
            _Quantity = _Quantity - (_Quantity % QuantityMultiple);

            OnPropertyChanged(nameof(SingleQuantityMultiple));
            OnPropertyChanged(nameof(LabelQuantityDescription));
            OnPropertyChanged(nameof(IncreaseQuantityCommand));
            OnPropertyChanged(nameof(DecreaseQuantityCommand));
            OnPropertyChanged(nameof(Quantity));
          }
        }
      }
    }

    [DataMember(), JsonPropertyAttribute("qm")]
    public int QuantityMultiple
    {
      get { return quantityMultiple; }
      set
      {
        if (quantityMultiple == value)
          return;
        // Changing the multiple does not re-round an existing Quantity; the next Quantity
        // assignment or step applies it.
        quantityMultiple = value;
        OnPropertyChanged(nameof(LabelQuantityDescription));
        OnPropertyChanged(nameof(IncreaseQuantityCommand));
        OnPropertyChanged(nameof(DecreaseQuantityCommand));
        OnPropertyChanged(nameof(QuantityMultiple));
      }
    }

    [DataMember(), JsonPropertyAttribute("cid")]
    public long CustomerID
    {
      get { return customerID; }
      set
      {
        if (customerID == value)
          return;
        customerID = value;
        OnPropertyChanged(nameof(CustomerID));
      }
    }

    [DataMember(), JsonPropertyAttribute("wid")]
    public long WarehouseID
    {
      get { return warehouseID; }
      set
      {
        if (warehouseID == value)
          return;
        warehouseID = value;
        OnPropertyChanged(nameof(WarehouseID));
      }
    }

    [DataMember(), JsonPropertyAttribute("p")]
    public string PrinterName
    {
      get { return printerName; }
      set
      {
        if (String.Equals(printerName, value, StringComparison.Ordinal))
          return;
        printerName = value;
        OnPropertyChanged(nameof(PrinterName));
      }
    }

    [DataMember(), JsonPropertyAttribute("psup")]
    public bool SuppressSendToPrinter
    {
      get { return suppressSendToPrinter; }
      set
      {
        if (suppressSendToPrinter == value)
          return;
        suppressSendToPrinter = value;
        OnPropertyChanged(nameof(SuppressSendToPrinter));
      }
    }

    [DataMember(), JsonPropertyAttribute("ser")]
    public List<LabelTraceInfo> Serials
    {
      get { return serials; }
      set
      {
        // Equals here compares list references, so adding to or removing from the same list raises
        // no notice; only assigning a different list does.
        if (Equals(serials, value))
          return;
        serials = value;

        OnPropertyChanged(nameof(SingleQuantityMultiple));
        OnPropertyChanged(nameof(LabelQuantityDescription));
        OnPropertyChanged(nameof(IncreaseQuantityCommand));
        OnPropertyChanged(nameof(DecreaseQuantityCommand));
        OnPropertyChanged(nameof(Serials));
      }
    }

    [DataMember(), JsonPropertyAttribute("t")]
    public bool IsTraceable
    {
      get { return isTraceable; }
      set
      {
        if (isTraceable == value)
          return;
        isTraceable = value;

        // Switching tracing changes which multiple steps and rounds Quantity, so the commands and
        // description are announced, but Quantity itself is left as it is.
        OnPropertyChanged(nameof(SingleQuantityMultiple));
        OnPropertyChanged(nameof(LabelQuantityDescription));
        OnPropertyChanged(nameof(IncreaseQuantityCommand));
        OnPropertyChanged(nameof(DecreaseQuantityCommand));
        OnPropertyChanged(nameof(SingleLabelOrPerBatchText));
        OnPropertyChanged(nameof(IsTraceable));
      }
    }

    [DataMember(), JsonPropertyAttribute("tt")]
    public TraceableType TraceableType
    {
      get { return traceableType; }
      set
      {
        if (traceableType == value)
          return;
        traceableType = value;

        OnPropertyChanged(nameof(SingleQuantityMultiple));
        OnPropertyChanged(nameof(LabelQuantityDescription));
        OnPropertyChanged(nameof(IncreaseQuantityCommand));
        OnPropertyChanged(nameof(DecreaseQuantityCommand));
        // Only this setter and SingleLabel announce SingleLabelOrPerBatchVisible, since its value
        // depends on just these two.
        OnPropertyChanged(nameof(SingleLabelOrPerBatchVisible));
        OnPropertyChanged(nameof(SingleLabelOrPerBatchText));
        OnPropertyChanged(nameof(TraceableType));
      }
    }

    /// <summary>
    /// Carries no DataMember and is marked JsonIgnore, so it is written by neither serializer.
    /// </summary>
    [JsonIgnore]
    public bool AutoGenerateNo
    {
      get { return autoGenerateNo; }
      set
      {
        if (autoGenerateNo == value)
          return;
        autoGenerateNo = value;

        OnPropertyChanged(nameof(AutoGenerateNo));
      }
    }

    /// <summary>
    /// Marked to be skipped as a data member yet given the JSON name "l", so JSON output includes
    /// the list while a data-contract serializer leaves it out.
    /// </summary>
    [IgnoreDataMember()]
    [JsonProperty("l")]
    public List<LabelDefinition> Labels
    {
      get { return labels; }
      set
      {
        // Reference comparison again: changing the contents of the current list raises no notice.
        if (Equals(labels, value))
          return;
        labels = value;
        OnPropertyChanged(nameof(Labels));
      }
    }

    /// <summary>
    /// Not serialized itself, so after deserialization only OverrideLabelID is filled and this
    /// stays null.
    /// </summary>
    [IgnoreDataMember()]
    public Models.Infrastructure.LabelDefinition OverrideLabel
    {
      get { return _OverrideLabel; }
      set
      {
        if (Equals(_OverrideLabel, value))
          return;
        _OverrideLabel = value;
        OnPropertyChanged(nameof(OverrideLabel));
        // Keeps the ID in step with the label, using 0 when the label is cleared; this is the only
        // place in the class that sets the privately settable ID.
        OverrideLabelID = value == null ? 0 : value.LabelDefinitionID;
      }
    }

    [DataMember(), JsonPropertyAttribute("oid")]
    public long OverrideLabelID
    {
      get { return overrideLabelID; }
      private set
      {
        if (overrideLabelID == value)
          return;
        overrideLabelID = value;
        OnPropertyChanged(nameof(OverrideLabelID));
      }
    }

    public int SingleQuantityMultiple
    {
      get
      {
        if (!_SingleQuantityMultiple.HasValue)
        {
          if (IsTraceable)
          {
            // Computed once and cached. Later changes to Serials, IsTraceable or TraceableType
            // raise a change notice but do not recompute it; only the setter and
            // SetLabelQuantityDescription replace it. With 4 serials it is 4. With no serials it
            // is 1 for a batch, otherwise the current Quantity, or 1 when that is not positive.
            _SingleQuantityMultiple = (Serials != null && Serials.Count() > 0) ? Serials.Count() : (TraceableType == TraceableType.Batch ? Convert.ToInt32(1) : (Quantity > 0 ? Quantity : Convert.ToInt32(1)));
          }
          else
          {
            _SingleQuantityMultiple = Convert.ToInt32(1);
          }
        }
        return _SingleQuantityMultiple.Value;
      }
      set
      {
        // Comparing through the getter first computes and caches the value, so assigning the value
        // it would have computed raises no notice.
        if (SingleQuantityMultiple == value)
          return;
        _SingleQuantityMultiple = value;

        OnPropertyChanged(nameof(LabelQuantityDescription));
        OnPropertyChanged(nameof(IncreaseQuantityCommand));
        OnPropertyChanged(nameof(DecreaseQuantityCommand));
        OnPropertyChanged(nameof(SingleQuantityMultiple));
      }
    }

    /// <summary>
    /// Batches never show the single-label option; for every other case it is shown exactly when
    /// SingleLabel is on.
    /// </summary>
    [IgnoreDataMember]
    public bool SingleLabelOrPerBatchVisible
    {
      get
      {
        if (TraceableType == TraceableType.Batch)
          return false;
        return SingleLabel;
      }
    }

    /// <summary>
    /// Text for the single-label toggle: only a traced item that is not serial-tracked reads "Per
    /// Batch".
    /// </summary>
    [IgnoreDataMember]
    public string SingleLabelOrPerBatchText
    {
      get
      {
        if (!IsTraceable)
          return "Single Label";

        if (TraceableType != TraceableType.Serial)
          return "Per Batch";
        return "Single Label";
      }
    }

    [DataMember(), JsonPropertyAttribute("sl")]
    public bool SingleLabel
    {
      get { return _SingleLabel; }
      set
      {
        if (_SingleLabel == value)
          return;
        _SingleLabel = value;

        OnPropertyChanged(nameof(SingleLabelOrPerBatchVisible));
        OnPropertyChanged(nameof(LabelQuantityDescription));
        OnPropertyChanged(nameof(IncreaseQuantityCommand));
        OnPropertyChanged(nameof(DecreaseQuantityCommand));
        OnPropertyChanged(nameof(SingleLabel));

        // Re-rounds the current count through the Quantity setter, which rounds once more and
        // announces the result: with SingleQuantityMultiple 4 and a count of 10, turning
        // SingleLabel on leaves 8. An untraced request is forced to one label when SingleLabel
        // turns on and kept as it is when it turns off.
        if (IsTraceable)
        {
          if (SingleLabel)
            Quantity = _Quantity - (_Quantity % SingleQuantityMultiple);
          else
            Quantity = _Quantity - (_Quantity % QuantityMultiple);
        }
        else if (SingleLabel)
          Quantity = 1;

        // Rebuilding the description here can also replace the cached SingleQuantityMultiple or
        // reset a zero QuantityMultiple to 1, as SetLabelQuantityDescription does.
        _LabelQuantityDescription = SetLabelQuantityDescription();
      }
    }

    /// <summary>
    /// Write-only. Turning it on writes the SingleLabel field directly, so none of SingleLabel's
    /// notices or rounding run, then recalculates the count through SetLabelQuantity; turning it
    /// off only stores the flag.
    /// </summary>
    [IgnoreDataMember]
    public bool IsLabelRequiredPerBatch
    {
      set
      {
        if (_IsLabelRequiredPerBatch == value)
          return;
        try
        {
          _IsLabelRequiredPerBatch = value;
          OnPropertyChanged(nameof(IsLabelRequiredPerBatch));
          if (_IsLabelRequiredPerBatch)
          {
            _SingleLabel = true;
            SetLabelQuantity();
          }
        }
        catch
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Write-only. A non-zero value is first written straight into the count, without rounding or a
    /// Quantity notice, and SetLabelQuantity may then replace it with a per-batch total; zero is
    /// only stored.
    /// </summary>
    [IgnoreDataMember]
    public int LabelQuantityOnGoodsReceived
    {
      set
      {
        if (_LabelQuantityOnGoodsReceived == value)
          return;
        try
        {
          _LabelQuantityOnGoodsReceived = value;
          OnPropertyChanged(nameof(LabelQuantityOnGoodsReceived));
          if (value != 0)
          {
            _Quantity = value;
            SetLabelQuantity();
          }
        }
        catch
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Rebuilt on every read, so it always reflects the current Quantity, multiples and flags; the
    /// setters announce it whenever one of those changes.
    /// </summary>
    [IgnoreDataMember]
    public string LabelQuantityDescription
    {
      get
      {
        _LabelQuantityDescription = SetLabelQuantityDescription();
        return _LabelQuantityDescription;
      }
    }

    /// <summary>
    /// Acts only on traced batch items that need labels per batch and leaves the count alone
    /// otherwise. The result goes straight into the field, so no Quantity notice is raised and no
    /// rounding applies.
    /// </summary>
    private void SetLabelQuantity()
    {
      try
      {
        if (IsTraceable && TraceableType == TraceableType.Batch && _IsLabelRequiredPerBatch)
        {
          // With a goods-received label quantity the count is entries times that quantity: 3
          // serial entries and 2 labels give 6, no list gives 2, and an empty list gives 0.
          // Without it the count is the number of entries, or 1 when there is no list.
          if (_LabelQuantityOnGoodsReceived != 0)
            _Quantity = ((Serials != null ? Serials.Count() : 1) * _LabelQuantityOnGoodsReceived);
          else if (Serials != null)
            _Quantity = Serials.Count();
          else
            _Quantity = 1;
        }
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Builds the label-count text from the current state and may write back to the multiples it
    /// divides by.
    /// </summary>
    string SetLabelQuantityDescription()
    {
      try
      {
        if (SingleLabel)
        {
          if (IsTraceable)
          {
            if (TraceableType == TraceableType.Batch)
            {
              // Reading the getter first fills the cache, and a stored multiple of 0 is replaced
              // by 1 before dividing. Quantity 6 with a multiple of 2 gives "(3 labels for each
              // batch)"; Quantity 1 with a multiple of 1 gives "(1 label for each batch)".
              _SingleQuantityMultiple = (SingleQuantityMultiple == 0 ? Convert.ToInt32(1) : SingleQuantityMultiple);
              return $"({(Quantity / _SingleQuantityMultiple.Value).ToString("#0")} label{((Quantity / _SingleQuantityMultiple.Value) > 1 ? "s" : "")} for each batch)";
            }
            else
              return "(1 label for each serial number)";
          }
          else
            return "";
        }
        else
        {
          // Assigning through the setter turns a zero multiple into 1 and announces it; a non-zero
          // value is assigned to itself, which the setter ignores.
          QuantityMultiple = (QuantityMultiple == 0 ? Convert.ToInt32(1) : QuantityMultiple);
          // Integer division drops any remainder: Quantity 7 with QuantityMultiple 3 on an
          // untraced item gives "(2 labels for each item)". A traced item names "serial number"
          // for serial tracking and "batch item" otherwise.
          return $"({(Quantity / QuantityMultiple).ToString("#0")} label{((Quantity / QuantityMultiple) > 1 ? "s" : "")} for each {(IsTraceable ? ((TraceableType == TraceableType.Serial) ? "serial number" : "batch item") : "item")})";
        }
      }
      catch
      {
        throw;
      }
    }

    [DataMember(), JsonPropertyAttribute("d")]
    public string Description
    {
      get { return description; }
      set
      {
        if (String.Equals(description, value, StringComparison.Ordinal))
          return;
        description = value;
        OnPropertyChanged(nameof(Description));
      }
    }

    /// <summary>
    /// Kept out of serialization, like DocumentNo, CustomerAccountNo, CustomerName and QtyToPick:
    /// none of these carries a DataMember or a JSON name.
    /// </summary>
    [IgnoreDataMember]
    public string Detail
    {
      get { return detail; }
      set
      {
        if (String.Equals(detail, value, StringComparison.Ordinal))
          return;
        detail = value;
        OnPropertyChanged(nameof(Detail));
      }
    }

    [DataMember(), JsonPropertyAttribute("tbnm")]
    public string TargetBinName
    {
      get { return targetBinName; }
      set
      {
        if (String.Equals(targetBinName, value, StringComparison.Ordinal))
          return;
        targetBinName = value;
        OnPropertyChanged(nameof(TargetBinName));
      }
    }

    /// <summary>
    /// Created once and then reused on every read. Each step goes through the Quantity setter, so a
    /// traced count is rounded again after the step.
    /// </summary>
    [IgnoreDataMember]
    public ICommand IncreaseQuantityCommand
    {
      get
      {
        if (_increaseQuantity == null)
          _increaseQuantity = new Command(() =>
          {
            // Traced items step by the multiple that matches the SingleLabel choice, untraced ones
            // by a single label.
            if (IsTraceable)
            {
              if (SingleLabel)
                Quantity += SingleQuantityMultiple;
              else
                Quantity += QuantityMultiple;
            }
            else
              Quantity += 1;
          });
        return _increaseQuantity;
      }
    }

    /// <summary>
    /// A RelayCommand that may run only while Quantity is above 0; its step sizes match
    /// IncreaseQuantityCommand and also pass through the Quantity setter.
    /// </summary>
    public ICommand DecreaseQuantityCommand
    {
      get
      {
        if (_decreaseQuantity == null)
          _decreaseQuantity = new Classes.RelayCommand((nothing) =>
          {
            if (IsTraceable)
            {
              if (SingleLabel)
                Quantity -= SingleQuantityMultiple;
              else
                Quantity -= QuantityMultiple;
            }
            else
              Quantity -= 1;
          }, (nothing) => Quantity > 0,
            this);
        return _decreaseQuantity;
      }
    }

    [IgnoreDataMember]
    public string DocumentNo
    {
      get { return documentNo; }
      set
      {
        if (String.Equals(documentNo, value, StringComparison.Ordinal))
          return;
        documentNo = value;
        OnPropertyChanged(nameof(DocumentNo));
      }
    }

    [IgnoreDataMember]
    public string CustomerAccountNo
    {
      get { return customerAccountNo; }
      set
      {
        if (String.Equals(customerAccountNo, value, StringComparison.Ordinal))
          return;
        customerAccountNo = value;
        OnPropertyChanged(nameof(CustomerAccountNo));
      }
    }

    [IgnoreDataMember]
    public string CustomerName
    {
      get { return customerName; }
      set
      {
        if (String.Equals(customerName, value, StringComparison.Ordinal))
          return;
        customerName = value;
        OnPropertyChanged(nameof(CustomerName));
      }
    }

    [IgnoreDataMember]
    public decimal QtyToPick
    {
      get { return qtyToPick; }
      set
      {
        if (Decimal.Equals(qtyToPick, value))
          return;
        qtyToPick = value;
        OnPropertyChanged(nameof(QtyToPick));
      }
    }
  }
}
