/*
 * Decides whether a pick item may be chosen by tapping instead of scanning, and moves a picked
 * quantity from a source item into a destination pick list. The scan enforcement level is read
 * once from the app data coordinator and cached. A "BackgroundDataLoadSuccess" message clears the
 * cache, so the next read picks up the refreshed setting. CanTapSelection asks the user through
 * messenger messages and waits on a TaskCompletionSource that the dialog callbacks complete.
 * HandleItemPick makes every list change on the main thread. It completes its own
 * TaskCompletionSource only after all changes are made, then reports whether the item's position
 * stayed valid.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using System.Diagnostics.CodeAnalysis;

namespace Obbezo.WM.Models.Coordinators
{
    public class PickCoordinator : DataCoordinator, IPickCoordinator
    {
        /// <summary>
        /// Null means the setting has not been read yet or was cleared by a background data load.
        /// </summary>
        private BarcodeScanEnforcementOptions? _BinScanEnforcement;
        private IAppDataCoordinator AppDataCoordinator;
        /// <summary>
        /// Button labels for the "problem scanning?" question: the positive answer (PROBLEM) means
        /// the user cannot scan, and the negative one (TRY_AGAIN) sends them back to scan.
        /// </summary>
        private const string PROBLEM = "Yes";
        private const string TRY_AGAIN = "No";

        /// <summary>
        /// The stored integer is cast straight to the enum without a range check, so a value with
        /// no matching member is kept and cached as it is.
        /// </summary>
        public async Task<BarcodeScanEnforcementOptions> BinScanEnforcement()
        {
            if (!_BinScanEnforcement.HasValue)
            {
                int scanEnforcement = await AppDataCoordinator.GetIntSetting("BinScanEnforcement");
                _BinScanEnforcement = (BarcodeScanEnforcementOptions)scanEnforcement;
            }

            return _BinScanEnforcement.Value;
        }

        public PickCoordinator(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator appData) : base(ds, repo, errorHandler)
        {
            this.AppDataCoordinator = appData;
            // The subscription is keyed on this instance, and the finalizer removes it again.
            MessagingCenter.Subscribe<object>(this, "BackgroundDataLoadSuccess", BackgroundDataUpdated);
        }

        ~PickCoordinator()
        {
            MessagingCenter.Unsubscribe<object>(this, "BackgroundDataLoadSuccess");
        }

        /// <summary>
        /// Clearing the cache makes the next BinScanEnforcement call read the setting again.
        /// </summary>
        private void BackgroundDataUpdated(object nothing)
        {
            _BinScanEnforcement = null;
        }

        /// <summary>
        /// Returns true when no scan is required, when a location item is already picked or packed,
        /// or when enforcement is neither Enforced nor Encourage. Enforced shows an alert and
        /// returns false. Encourage asks whether scanning failed: "No" returns false, while "Yes"
        /// followed by a non-empty reason posts a scan failure and returns true.
        /// </summary>
        public async Task<bool> CanTapSelection(ITapValidation item)
        {
            if (item.RequiresScan)
            {
                string itemType = "";
                bool isAlreadyPicked = false;

                switch (item.BarcodeType)
                {
                    case BarcodeType.StockItem:
                        itemType = "Stock Item";
                        break;
                    case BarcodeType.Location:
                        itemType = "Bin";
                        // The runtime type name must match exactly, so a type derived from
                        // PickListItem does not take this branch.
                        if (item.GetType().FullName == "Obbezo.WM.Models.Stock.PickListItem")
                        {
                            PickListItem picklistItem = (PickListItem)item;

                            // A bin item that is already picked or packed, or sits in a pick or
                            // pack bin, skips enforcement and can be tapped freely.
                            if (picklistItem.IsPicked
                                || PickingTools.IsAPickBin(picklistItem.BinName)
                                || picklistItem.IsPacked
                                || PickingTools.IsAPackBin(picklistItem.BinName))
                            {
                                isAlreadyPicked = true;
                            }
                        }
                        break;
                    case BarcodeType.TraceableItem:
                        itemType = "Serial";
                        break;
                }

                if (!isAlreadyPicked)
                {
                    // The same bin setting governs stock item and serial scans too. The second
                    // call below normally returns the cached value, unless a background load
                    // cleared it between the two calls.
                    if (await BinScanEnforcement() == BarcodeScanEnforcementOptions.Enforced)
                    {
                        WeakReferenceMessenger.Default.Send(new MessagingServiceAlert()
                        {
                            Title = String.Format("Scan " + itemType),
                            Message = String.Format("You must scan the " + itemType),
                            Cancel = "OK"
                        });

                        return false;
                    }
                    else if (await BinScanEnforcement() == BarcodeScanEnforcementOptions.Encourage)
                    {
                        // The method stays suspended until a dialog callback completes this
                        // source; if no recipient ever calls OnCompleted, the await never
                        // finishes.
                        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

                        WeakReferenceMessenger.Default.Send(new MessagingServiceQuestion()
                        {
                            Title = String.Format("Scan " + itemType),
                            Question = String.Format("Is there a problem scanning the " + itemType + "'s barcode?"),
                            Positive = PROBLEM,
                            Negative = TRY_AGAIN,
                            OnCompleted = new Action<bool>(result =>
                            {
                                if (result)
                                {
                                    WeakReferenceMessenger.Default.Send(new MessagingServiceAskInput()
                                    {
                                        Title = String.Format("Reason"),
                                        Question = String.Format("What's the problem with the barcode? (Must be completed)"),
                                        OnCompleted = new Action<string>(inputResult =>
                                        {
                                            // A null or empty reason counts as a refusal: nothing
                                            // is posted and the tap is rejected.
                                            bool inputIsValid = !String.IsNullOrEmpty(inputResult);

                                            if (inputIsValid)
                                            {
                                                // The tap is allowed as soon as the failure post is
                                                // issued; its outcome is not checked here.
                                                DataService.PostBinScanFailure(item.BarcodeReference, inputResult, itemType, 0);
                                            }

                                            tcs.TrySetResult(inputIsValid);
                                        })
                                    });
                                }
                                else
                                {
                                    tcs.TrySetResult(false);
                                }
                            })
                        });

                        return await tcs.Task;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds pickItem's selected quantity to list. A stock item (StockItemID above zero) merges
        /// into the entry whose BinItemID matches intoBin; any other item merges into a picked
        /// entry with the same ForeignID. If no entry matches, a new one is added. The source's
        /// children are then reduced and its selection cleared. The result is false when child
        /// items or a ForeignID conflict make the position invalid, but the merge is made either
        /// way.
        /// </summary>
        public async Task<bool> HandleItemPick(Collection<PickListItem> list, PickListItem pickItem, BinItem intoBin)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            // BeginInvokeOnMainThread returns no task, so the TaskCompletionSource lets callers
            // await the point where the main-thread work has finished.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                bool positionValid = true;

                if (pickItem.StockItemID > 0)
                {
                    PickListItem match = list.FirstOrDefault(c => (c.BinItemID == intoBin?.BinItemID));

                    // Child items on either the source or the matched entry mark the position
                    // invalid, yet the quantities below are still merged.
                    if ((pickItem.ChildPickListItems != null && pickItem.ChildPickListItems.Count > 0)
                        || (match != null && match.ChildPickListItems != null && match.ChildPickListItems.Count > 0))
                    {
                        positionValid = false;
                    }

                    if (match != null)
                    {
                        // A matched entry with ForeignID 0 accepts any source; one with a positive
                        // ForeignID must equal the source's.
                        if (match.ForeignID > 0 && pickItem.ForeignID != match.ForeignID)
                        {
                            positionValid = false;
                        }

                        // For example, a match requesting 5 that receives a selection of 3 now
                        // requests 8. The same amount also goes to the child with the source's
                        // ForeignID, or to a new child if none has it.
                        match.StockUnitQuantityRequested += pickItem.StockUnitQuantitySelected;

                        if (match.ChildPickListItems != null && match.ChildPickListItems.Count > 0)
                        {
                            PickListItem childMatch = match.ChildPickListItems.FirstOrDefault(
                                c => (
                                    c.ForeignID == pickItem.ForeignID
                                    )
                                );

                            if (childMatch != null)
                                childMatch.StockUnitQuantityRequested += pickItem.StockUnitQuantitySelected;
                            else
                                match.ChildPickListItems.Add(new PickListItem(pickItem.StockItem, match.BinItem)
                                {
                                    StockUnitQuantityRequested = pickItem.StockUnitQuantitySelected,
                                    Code = match.Code,
                                    Description = match.Description,
                                    ForeignID = pickItem.ForeignID,
                                    PickType = pickItem.PickType
                                });
                        }
                    }
                    else
                    {
                        list.Add(new PickListItem(pickItem.StockItem, intoBin)
                        {
                            StockUnitQuantityRequested = pickItem.StockUnitQuantitySelected,
                            Code = pickItem.Code,
                            Description = pickItem.Description,
                            Labels = pickItem.Labels,
                            ForeignID = pickItem.ForeignID,
                            PickType = pickItem.PickType
                        });
                    }
                }
                else
                {
                    // Items without a stock item ID merge by ForeignID among entries already
                    // marked picked, and intoBin is ignored.
                    PickListItem match = list.FirstOrDefault(
                        c => (
                        c.ForeignID == pickItem.ForeignID
                        && c.IsPicked
                        ));

                    if (match != null)
                    {
                        match.StockUnitQuantityRequested += pickItem.StockUnitQuantitySelected;
                    }
                    else
                    {
                        // The new entry keeps the source's own bin, copies its despatch notes and
                        // is marked picked at once.
                        list.Add(new PickListItem(pickItem.StockItem, pickItem.BinItem)
                        {
                            Code = pickItem.Code,
                            Description = pickItem.Description,
                            ForeignID = pickItem.ForeignID,
                            DespatchNotes = pickItem.DespatchNotes,
                            PickType = pickItem.PickType,
                            IsPicked = true,
                            Labels = pickItem.Labels,
                            StockUnitQuantityRequested = pickItem.StockUnitQuantitySelected
                        });
                    }
                }

                // The source's children are reduced by the quantity just moved, so they do not
                // stay requested as well.
                if (pickItem.ChildPickListItems != null && pickItem.ChildPickListItems.Count > 0)
                {
                    if (pickItem.StockUnitQuantitySelected != 0)
                    {
                        // The selection is spread over the children in order. For example, a
                        // selection of 7 over children requesting 4 and 5 takes 4 from the first
                        // and 3 from the second, leaving 0 and 2. Children that reach zero stay in
                        // the list.
                        decimal totalQty = pickItem.StockUnitQuantitySelected;

                        foreach (PickListItem child in pickItem.ChildPickListItems)
                        {
                            if (totalQty <= 0)
                                break;

                            decimal sub = Math.Min(totalQty, child.StockUnitQuantityRequested);
                            child.StockUnitQuantityRequested -= sub;
                            totalQty -= sub;
                        }
                    }
                    else
                    {
                        // With no parent selection, each child's own selection is used instead.
                        // Children are collected first and removed afterwards, because removing
                        // them during the foreach would break the enumeration.
                        System.Collections.Generic.List<PickListItem> toRemove = new System.Collections.Generic.List<PickListItem>();

                        foreach (PickListItem child in pickItem.ChildPickListItems)
                        {
                            if (child.StockUnitQuantitySelected > 0)
                            {
                                child.StockUnitQuantityRequested -= child.StockUnitQuantitySelected;

                                if (child.QuantityRequested <= 0)
                                {
                                    toRemove.Add(child);
                                }
                                else
                                {
                                    child.QuantitySelected = 0;
                                }
                            }
                        }

                        foreach (PickListItem r in toRemove)
                        {
                            pickItem.ChildPickListItems.Remove(r);
                        }
                    }
                }

                // The selection is cleared only at this point, because the loops above still read
                // the selected quantities.
                pickItem.ClearSelected();

                tcs.TrySetResult(positionValid);
            });

            return await tcs.Task;
        }
    }
}
