/*
 * Decides whether a tap on an item that should be scanned may go ahead, using a scan enforcement
 * setting that is read once and cached. Enforced refuses the tap with an alert until the caller
 * sets AlreadyScanned. Encourage escalates over successive taps on the same instance: first an
 * alert and a refusal, then a question and a choice of problem, after which taps pass. Dialogs go
 * out as messages, and their OnCompleted callbacks complete the TaskCompletionSource that
 * CanTapSelection awaits, so the answer arrives only when a receiver invokes those callbacks.
 */
using Xamarin.Forms;
using CommunityToolkit.Mvvm.Messaging;
using Autofac;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Web;
using System;
using System.Threading.Tasks;

namespace Obbezo.WM.Models.Classes;

public class ItemCanTapHandler
{
   /// <summary>
   /// Cached for the life of the instance: later calls return the first value read, even if they
   /// pass a different setting name.
   /// </summary>
   private Enums.BarcodeScanEnforcementOptions? _BarcodeScanEnforcement = null;
   private async Task<Enums.BarcodeScanEnforcementOptions> BarcodeScanEnforcement(string Setting)
   {
      if (!_BarcodeScanEnforcement.HasValue)
      {
         AppDataCoordinator = AppContainer.Container.Resolve<IAppDataCoordinator>();
         var value = await AppDataCoordinator.GetIntSetting(Setting);
         // An integer that matches neither Enforced nor Encourage falls through both checks in
         // CanTapSelection, so the tap is allowed.
         _BarcodeScanEnforcement = (Enums.BarcodeScanEnforcementOptions)value;

      }
      return _BarcodeScanEnforcement.Value;
   }

   IAppDataCoordinator AppDataCoordinator;

   /// <summary>
   /// The caller sets this; this class reads it but never changes it.
   /// </summary>
   public bool AlreadyScanned { get; set; }

   /// <summary>
   /// A null item, or one that does not require a scan, is always allowed.
   /// </summary>
   public async Task<bool> CanTapSelection(ITapValidation item)
   {
      if (item != null)
      {
         if (item.RequiresScan)
         {
            string itemType = "";
            string settingString = "";

            // Any other BarcodeType leaves itemType and settingString empty, so a lookup that is
            // not yet cached uses an empty setting name.
            switch (item.BarcodeType)
            {
               case BarcodeType.StockItem:
                  {
                     itemType = "Stock Item";
                     settingString = "BarcodeScanEnforcementStockItem";
                     break;
                  }
               case BarcodeType.Location:
                  {
                     itemType = "Bin";
                     settingString = "BinScanEnforcement";
                     break;
                  }
               // Serials share the stock item setting.
               case BarcodeType.TraceableItem:
                  {
                     itemType = "Serial";
                     settingString = "BarcodeScanEnforcementStockItem";
                     break;
                  }
            }

            if (await BarcodeScanEnforcement(settingString) == Enums.BarcodeScanEnforcementOptions.Enforced)
            {
               if (!AlreadyScanned)
               {
                  WeakReferenceMessenger.Default.Send(new MessagingServiceAlert { Title = "Scan " + itemType, Message = "You must scan the " + itemType, Cancel = "OK" });
                  return false;
               }
               return true;
            }
            else if (await BarcodeScanEnforcement(settingString) == Enums.BarcodeScanEnforcementOptions.Encourage)
            {
               if (AlreadyScanned)
               {
                  // Scanning isn't enforced, but the user scanned it anyway, so no need to check this now.
                  return true;
               }

               TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

               if (!firstEncouragedQuestionAsked)
               {
                  WeakReferenceMessenger.Default.Send(new MessagingServiceAlert { Title = "Scan " + itemType, Message = "This " + itemType + " needs to be scanned", Cancel = "OK" });
                  firstEncouragedQuestionAsked = true;
                  // The result is set before the await, so the first encouraged tap returns false
                  // at once.
                  taskCompletionSource.TrySetResult(false);
               }
               else if (!lastEncouragedQuestionAsked)
               {
                  WeakReferenceMessenger.Default.Send(new MessagingServiceQuestion
                  {
                     Title = "Scan " + itemType,
                     Question = "Is there a problem scanning the " + itemType + "'s barcode?",
                     Positive = PROBLEM,
                     Negative = TRY_AGAIN,
                     OnCompleted = (result) =>
                     {
                        // true means the Positive button, PROBLEM, was chosen. Choosing TRY_AGAIN
                        // refuses the tap and leaves lastEncouragedQuestionAsked false, so the
                        // next tap asks again.
                        if (result)
                        {
                           // User has indicated there's a problem scanning this.
                           WeakReferenceMessenger.Default.Send(new MessagingServiceChoice
                           {
                              Title = "What's the problem with the barcode?",
                              Items = ["No barcode", "Barcode incorrect"],
                              Cancel = "Cancel",
                              OnCompleted = async (inputResult) =>
                              {
                                 try
                                 {
                                    // Cancelling or giving no reason refuses this tap but still
                                    // ends the questioning, so the next tap passes.
                                    bool reasonProvided = (!String.IsNullOrEmpty(inputResult) && inputResult != "Cancel");
                                    if(reasonProvided)
                                    {
                                       RestService restService = new RestService();
                                       await restService.PostBinScanFailure(item.BarcodeReference, inputResult, itemType, 0);
                                    }
                                    lastEncouragedQuestionAsked = true;
                                    taskCompletionSource.TrySetResult(reasonProvided);
                                 }
                                 catch
                                 {
                                    WeakReferenceMessenger.Default.Send(new MessagingServiceAlert { Title = "Scan " + itemType, Message = "Problem reporting bin problem. Please try again.", Cancel = "OK" });
                                    taskCompletionSource.TrySetResult(false);
                                 }
                              }
                           });
                        }
                        else
                        {
                           // NO! Don't want to scan it
                           taskCompletionSource.TrySetResult(false);
                        }
                     }
                  });
               }
               else
               {
                  // Once the problem choice has been answered, every later tap on this instance
                  // passes, because neither flag is ever reset.
                  taskCompletionSource.TrySetResult(true);
               }
               return await taskCompletionSource.Task;
            }
         }

      }

      return true;
   }

   private const string PROBLEM = "Yes";
   private const string TRY_AGAIN = "No";


   private bool firstEncouragedQuestionAsked = false;
   private bool lastEncouragedQuestionAsked = false;

}
