/*
 * Defines message types and string keys for app-wide notifications. Most say that a list or screen
 * should refresh, or that an operation such as a despatch, receipt or kit build has finished. Each
 * event is its own nested class so a receiver can subscribe by type. Most carry no data; those
 * deriving from Message pass their one constructor argument to that base. The three string
 * constants sit alongside the types as name keys.
 */
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;

namespace Obbezo.WM.Models.Classes.Messaging;

public static class MessageKeys
{
   public const string POReturned = "POReturned";
   public const string PODespatched = "PODespatched";
   
   public const string SOPDespatchRefresh = "SOPDespatchRefresh";

   #region Works Orders
   public class WorksOrderIssued
   {
      public WorksOrderIssued()
      {
      }
   }
   /// <summary>
   /// Carries the BinItemSelection involved, passed to the Message base.
   /// </summary>
   public class WorksOrderUnIssued : Message
   {
      public WorksOrderUnIssued(BinItemSelection BinItemSelection) : base(BinItemSelection)
      {
      }
   }

   public class WorksOrderPicked
   {
      public WorksOrderPicked()
      {
      }
   }


   public class WorksOrderRefresh
   {
      public WorksOrderRefresh()
      {
      }
   }

   public class WorksOrderFinishedItems
   {
      public WorksOrderFinishedItems()
      {
      }
   }
   #endregion
   public class ScannerAttached : Message
   {
      /// <summary>
      /// Carries the attached device's name as its payload.
      /// </summary>
      public ScannerAttached(string DeviceName) : base(DeviceName)
      {
      }
   }
   public class ScannerDetatched
   {
      public ScannerDetatched()
      {
      }
   }
   public class RefreshUSBSerialConnection
   {
      public RefreshUSBSerialConnection()
      {
      }
   }

   public class SalesOrderRefresh
   {
      public SalesOrderRefresh()
      {
      }
   }

   /// <summary>
   /// This is nested in MessageKeys, so it is a different type from the top-level
   /// Messaging.SerialAdded that carries a TraceableItem. The two are not interchangeable for a
   /// receiver subscribed by type.
   /// </summary>
   public class SerialAdded
   {
      public SerialAdded()
      {
      }
   }
   public class KitLinesRefresh
   {
      public KitLinesRefresh()
      {
      }
   }


   public class KitDisassembled
   {
      public KitDisassembled()
      {
      }
   }

   public class KitBuilt : Message
   {
      /// <summary>
      /// Carries the request builder of the built kit.
      /// </summary>
      public KitBuilt(PostAddStockRequestBuilder Result) : base(Result)
      {
      }
   }

   public class KitBuiltAfterSOPDespatch : Message
   {
      /// <summary>
      /// Carries the DespatchResult of the despatch that led to the kit build.
      /// </summary>
      public KitBuiltAfterSOPDespatch(DespatchResult Result) : base(Result)
      {
      }
   }

   public class BinStocktakeComplete
   {
      public BinStocktakeComplete()
      {
      }
   }

   public class BinCreated
   {
      public BinCreated()
      {
      }
   }

   public class DynamicStockTakeListRefresh
   {
      public DynamicStockTakeListRefresh()
      {
      }
   }
   public class POReceived
   {
      public POReceived()
      {
      }
   }
   public class SOPDespatched
   {
      public SOPDespatched()
      {
      }
   }

   /// <summary>
   /// Has no explicit constructor; the implicit parameterless one is used, as for
   /// TransferListRefresh.
   /// </summary>
   public class SalesOrdersListRefresh
   {
   }
   
   public class SOPReturned
   {
      public SOPReturned()
      {
      }
   }
   public class StockTransferDespatched
   {
      public StockTransferDespatched()
      {
      }
   }
   public class StockTransferReceived
   {
      public StockTransferReceived()
      {
      }
   }
   public class PutAwayListRefresh : Message
   {
      /// <summary>
      /// The selection is optional, so the base gets null when the refresh concerns no particular
      /// item.
      /// </summary>
      public PutAwayListRefresh(BinItemSelection BinItemSelection = null) : base(BinItemSelection)
      {
      }
   }
   public class ShippingContainerRefresh
   {
      public ShippingContainerRefresh()
      { }
   }
   public class ItemPutAway
   {
      public ItemPutAway()
      {
      }
   }
   public class TransferListRefresh
   {
   }
   public class TransferRefresh
   {
      public TransferRefresh()
      {
      }
   }
   public class ReplenishmentToPickRefresh
   {
      public ReplenishmentToPickRefresh()
      {
      }
   }
   public class ReplenishmentToPutAwayRefresh
   {
      public ReplenishmentToPutAwayRefresh()
      {
      }
   }
   public class OperationStarted
   {
      public OperationStarted()
      {
      }
   }
   public class OperationEnded
   {
      public OperationEnded()
      {
      }
   }
   public class OperationRefresh
   {
      public OperationRefresh()
      {
      }
   }
   public class OperationDetails
   {
      public OperationDetails()
      {
      }
   }
   public class Analytics_DialogShowing
   {
      public Analytics_DialogShowing()
      {
      }
   }
   public class Analytics_BluetoothConnectionRequested
   {
      public Analytics_BluetoothConnectionRequested()
      {
      }
   }
   public class ApplicationLogout
   {
      public ApplicationLogout()
      {
      }
   } 
   public class LoginWithOverrideAlreadyLoggedIn
   {
      public LoginWithOverrideAlreadyLoggedIn()
      {
      }
   }

   public class HireTransferListRefresh
   {
      public HireTransferListRefresh() { }
   }

   public class WOWavePickListRefresh
   {
      public WOWavePickListRefresh() { }
   }

   public class WOWavePickItemsRefresh
   {
      public WOWavePickItemsRefresh() { }
   }

   public class VanPicksListRefresh
   {
      public VanPicksListRefresh() { }
   }

   public class BinItemSelectionListRefresh
   {
      public BinItemSelectionListRefresh() { }
   }
}
