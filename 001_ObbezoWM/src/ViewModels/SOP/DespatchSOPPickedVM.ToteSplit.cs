/*
 * Handles the despatch steps that follow picking, for a partial class of the picked-items view
 * model. For wave picks that do not yet have a package number, it works out which totes hold each
 * order's quantity and pushes a page that asks the user to confirm them. It also asks for a box
 * count, or takes one, before opening box dimension selection. The two async methods that push
 * pages finish through a TaskCompletionSource, which the page callback or the input dialog's
 * completion sets.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        /// <summary>
        /// Returns true when there is nothing to split or once the tote page reports back. It
        /// returns false only when an exception is caught.
        /// </summary>
        public async Task<bool> HandleOrderQuantityReduction(PickListItem oPickListItem)
        {
            try
            {
                if (string.IsNullOrEmpty(oPickListItem.PackageNumber))// Normal Pick
            {
                    // The tote split applies only to wave picks that are not tilted picks. Every
                    // other item falls through to the final return true.
                    if (DespatchSOPVM.IsWavePick && !DespatchSOPVM.SOPOrderReturn.TiltedPdPick)
                    {
                        PickListItem item = oPickListItem;
                        // Wave Pick Voice Picking
                        var shippingContainerType = ShippingContainerType.Tote;
                        // Wave packs use the container type chosen in the wave info. Otherwise the
                        // type stays Tote.
                        if (DespatchSOPVM.IsWavePack)
                            shippingContainerType = DespatchSOPVM.WaveInfoVM.SelectedShippingContainerType;

                        // Holds (order ID, quantity requested) pairs. A positive SOPOrderReturnID
                        // means a single-order line; otherwise the line groups child items and
                        // each child adds its own pair.
                        List<Tuple<long, decimal>> qtyreqd_SOPOrderReturnID = new List<Tuple<long, decimal>>();

                        if (item.SOPOrderReturnID > 0)//Single
                            qtyreqd_SOPOrderReturnID.Add(new Tuple<long, decimal>(item.SOPOrderReturnID, item.QuantityRequested));
                        else
                            qtyreqd_SOPOrderReturnID = item.ChildPickListItems.Select(s => new Tuple<long, decimal>(s.SOPOrderReturnID, s.QuantityRequested)).ToList();

                        var QuantityPicked = item.QuantitySelected;
                        // All SOPs and how many totes the quantites exists in

                        var sopOrdersInWhichTotes = DespatchSOPVM.WaveInfoVM.SOPOrderReturns.Join(qtyreqd_SOPOrderReturnID, SOP => SOP.SOPOrderReturnID, kvp => kvp.Item1,
                            (SOP, kvp) => new ToteToSalesOrder
                            {
                                SalesOrder = SOP.SalesOrder,
                                SOPOrderReturnID = SOP.SOPOrderReturnID,
                                BoxNumbersFormatted = SOP.BoxNumbersFormatted,
                                Tote = SOP.Tote,
                                ShippingContainerType = SOP.ShippingContainerType,
                                QuantityRequested = kvp.Item2
                            }).ToList();

                        // The preference defaults to false when it is not set. In that case orders
                        // with no box numbers are dropped, and only orders already assigned to
                        // boxes are offered for splitting.
                        if (!Preferences.Get("PickingSplitQuantityInUse", false))
                        {
                            sopOrdersInWhichTotes = sopOrdersInWhichTotes.Where(w => !string.IsNullOrEmpty(w.BoxNumbersFormatted)).ToList();
                        }

                        //remove any with ZERO quantity requested - the row on the listview has zero quantities, we filter it out
                        sopOrdersInWhichTotes = sopOrdersInWhichTotes.Where(w => w.QuantityRequested > 0).ToList();


                        // Example: a grouped line has children for order 10 (qty 3) and order 11
                        // (qty 0). Order 11 is removed by the zero-quantity filter above, so only
                        // order 10 reaches the tote page.
                        if (sopOrdersInWhichTotes.Count > 0)  // if there are other totes, we need to ask how many of this particualr order number are in this tote
                        {
                            // Each item takes the box numbers of the first joined entry for its
                            // own order. If there is no match, FirstOrDefault leaves the package
                            // number null.
                            if (item.SOPOrderReturnID > 0)//Single
                            {
                                //NOTE - this only works becuase we enforce that a split setting for all totes has been configured,
                                item.PackageNumber = sopOrdersInWhichTotes.Where(s => s.SOPOrderReturnID == item.SOPOrderReturnID).Select(s => s.BoxNumbersFormatted).FirstOrDefault();
                                item.ShippingContainerType = shippingContainerType;
                            }
                            else
                                foreach (var childItem in item.ChildPickListItems)
                                {
                                    //NOTE - this only works becuase we enforce that a split setting for all totes has been configured,
                                    childItem.PackageNumber = sopOrdersInWhichTotes.Where(w => w.SOPOrderReturnID == childItem.SOPOrderReturnID).Select(s => s.BoxNumbersFormatted).FirstOrDefault();
                                    childItem.ShippingContainerType = shippingContainerType;
                                }

                            // The page's callback completes this source. The callback ignores the
                            // totes it is given and only signals that the user has finished.
                            var tcs = new TaskCompletionSource<bool>();
                            var quantityInWhichTotes = new SOPQuantityInWhichTotes(sopOrdersInWhichTotes, totes =>
                            {
                                tcs.TrySetResult(true);
                                return Task.CompletedTask;
                            }, shippingContainerType);

                            await PushAsync(quantityInWhichTotes);

                            // Does not return until the pushed page calls the callback, so the
                            // caller waits on the user.
                            return await tcs.Task;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                //dont alert the customer, this is purely for User Experience
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);

                // The error is logged without an alert, and false tells the caller that the split
                // did not complete.
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Asks for a box count through the messaging service's DisplayAskInput dialog. A positive
        /// whole number opens box dimension selection for the current order.
        /// </summary>
        private async Task<bool> PromptForBoxesProceed(bool despatchAllPicked, List<TraceableKitRequest> TraceableKits)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            MessagingService.Current.SendMessage("DisplayAskInput", new MessagingServiceAskInput
            {
                InputType = Keyboard.Numeric,
                Question = "Enter number of boxes",
                CurrentValue = "Current - 0",
                Title = "Boxes",
                OnCompleted = result =>
                {
                    try
                    {
                        // An empty answer shows no alert and opens no page. The task still
                        // completes in the finally block.
                        if (!string.IsNullOrEmpty(result))
                            try
                            {
                                // Non-numeric input and values of zero or less both show the same
                                // error alert.
                                if (int.TryParse(result, out var pushVal))
                                    if (pushVal > 0)
                                    {
                                        // The push is queued on the main thread and is not
                                        // awaited. The returned task can therefore complete before
                                        // the page appears.
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await PushAsync(new BoxDimensionSelection(DespatchSOPVM.Boxes, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, pushVal, despatchAllPicked, TraceableKits, BoxSelectionDespatchButtonFunc, new BoxSelectionDespatchRequest(), DespatchSOPVM.IsDisablePackageDimensionPrompt));
                                        });
                                    }
                                    else
                                    {
                                        RequestAlert("Error", "Number of boxes must be entered", "OK", WMSoundPlayer.Sounds.Error);
                                    }
                                else
                                {
                                    RequestAlert("Error", "Number of boxes must be entered", "OK", WMSoundPlayer.Sounds.Error);
                                }
                            }
                            catch (Exception e)
                            {
                                ErrorHandler.HandleError(e, "", false);
                            }
                    }
                    finally
                    {
                        // Always sets true, whether the input was accepted, rejected or threw. The
                        // awaiting caller resumes and cannot tell these outcomes apart.
                        taskCompletionSource.TrySetResult(true);
                    }
                }
            });

            // Completes only after the dialog's OnCompleted runs, so this method waits until the
            // user answers.
            return await taskCompletionSource.Task;
        }
        
        /// <summary>
        /// Takes the box count and the dimension-prompt flag from the caller instead of asking for
        /// them. It opens the same box dimension selection page with a new request object, and
        /// returns true once the push is awaited.
        /// </summary>
        public async Task<bool> HandlePassPalletPick(bool bDisablePackageDimensionPrompt, int boxCount, bool despatchAllPicked, List<TraceableKitRequest> TraceableKits)
        {
            await PushAsync(new BoxDimensionSelection(DespatchSOPVM.Boxes, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, boxCount, despatchAllPicked, TraceableKits, BoxSelectionDespatchButtonFunc, new BoxSelectionDespatchRequest(), bDisablePackageDimensionPrompt));
            return true;
        }
    }
}
