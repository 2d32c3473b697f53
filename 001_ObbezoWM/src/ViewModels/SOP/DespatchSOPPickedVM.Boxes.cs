/*
 * Manages the boxes (shipping containers) for an order or return being despatched, and decides how
 * the despatch is confirmed. Scanned boxes go through ProcessBox and boxes picked on the selection
 * page go through SelectBox. Both add to the shared DespatchSOPVM.Boxes list only when no box with
 * the same Number is already there. ValidateDespatchOrder first runs ValidateDespatch. It then
 * either calls InternalOnConfirm directly, opens a BoxDimensionSelection page that finishes
 * through BoxSelectionDespatchButtonFunc, or clears the boxes and shows a note popup before
 * confirming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Web;
using System.Web;
using Plugin.Badge.Abstractions;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.Views.SOP;
using SQLiteNetExtensionsAsync.Extensions;
using Rg.Plugins.Popup.Services;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        #region Public Commands
        /// <summary>
        /// Adds the current box to the list of boxes for this order/return
        /// </summary>
        protected async Task ProcessBox(ShippingContainer item)
        {
            // Unlike SelectBox, a processed box does not stay current, so the next scan starts
            // with no current box.
            CurrentBox = null;

            // Matching is by Number only, so scanning the same box twice leaves one entry in the
            // list.
            if (!DespatchSOPVM.Boxes.Any(a => a.Number == item.Number))
            {
                DespatchSOPVM.Boxes.Add(item);
            }
            OnPropertyChanged("CurrentBoxVisibleAtPacking");

            // The user lock is released before the page is popped, so it is cleared even though
            // the user leaves this page.
            await DataService.ClearUserLock();

            await PopAsync();
        }
        /// <summary>
        /// Opens a box selection page in order to select existing boxes
        /// </summary>
        async void OpenBoxSelection()
        {
            try
            {
                // SelectBox is passed as the callback, so each box chosen on the page becomes
                // current and is added to DespatchSOPVM.Boxes.
                var selectPage = new BoxSelection(BoxForeignType.SOP, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, DespatchSOPVM.SOPOrderReturn.DocumentNo, true, DespatchSOPVM.Boxes, SelectBox, 1);

                selectPage.StoreID = DespatchSOPVM.Store;
                await PushAsync(selectPage);
            }
            catch (Exception ex)
            {
                // The method is async void, so no caller can observe an exception; catching here
                // stops it from escaping.
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Makes the selected box the current box and adds it to the boxes for this order/return
        /// </summary>
        private async Task SelectBox(ShippingContainer item)
        {
            // The chosen box stays current, so later packing steps can put items into it.
            CurrentBox = item;

            if (!DespatchSOPVM.Boxes.Any(a => a.Number == item.Number))
            {
                DespatchSOPVM.Boxes.Add(item);
            }
            OnPropertyChanged("CurrentBoxVisibleAtPacking");
        }

        /// <summary>
        /// Confirms the marking this order/return as despatched
        /// </summary>
        public async Task ValidateDespatchOrder(bool despatchAllPicked, List<Courier> Couriers, List<TraceableKitRequest> TraceableKits)
        {
            //Validate that the order/return is despatched
            var boxCheck = await ValidateDespatch(despatchAllPicked);

            // Nothing further happens when validation fails; the user stays on this page.
            if (!boxCheck) return;
            bool bDisablePackageDimensionPrompt = false;
            // If the setting is missing or not a valid boolean, TryParse yields false and the
            // dimension prompt stays enabled.
            Boolean.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "DisablePackageDimensionPrompt").Result?.Value, out bDisablePackageDimensionPrompt);

            var isCourierPopulated = false;
            // isCourierPopulated becomes true only when couriers exist and the selection is blank
            // or "No Courier"; that value sends the flow to the else branch below.
            if (Couriers.Count > 0)
            {
                if (SelectedCourier.Trim() == "" || SelectedCourier.Trim() == "No Courier")
                {
                    isCourierPopulated = true;
                }
            }



            if (DespatchSOPVM.IsEnterNumberOfBoxesAtDespatch && !isCourierPopulated)
            {
                //If the shipping container all have a type of ShippingContainerType.Courier - This means they aren't physical boxes that we would enter dimensions for
                if (DespatchSOPVM.Boxes.Count != 0 && !DespatchSOPVM.Boxes.All(x => x.ShippingContainerType == ShippingContainerType.Courier))
                {
                    // Courier and Manifest containers are not counted. For example, a Courier, a
                    // Manifest and one carton give boxCount 1, so the dimension page opens unless
                    // the prompt is disabled.
                    int boxCount = DespatchSOPVM.Boxes.Where(x => x.ShippingContainerType != ShippingContainerType.Courier && x.ShippingContainerType != ShippingContainerType.Manifest).ToList().Count;


                    if (boxCount == 0 || bDisablePackageDimensionPrompt == true)
                    {
                        await InternalOnConfirm(despatchAllPicked, DespatchSOPVM.Boxes, TraceableKits);
                    }
                    else
                    {
                        // The page is pushed on the main thread without awaiting it, so this
                        // method returns and confirmation happens later in
                        // BoxSelectionDespatchButtonFunc.
                        Device.BeginInvokeOnMainThread(async () => await PushAsync(new BoxDimensionSelection(DespatchSOPVM.Boxes, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, (int)DespatchSOPVM.Boxes?.Count, false, TraceableKits, BoxSelectionDespatchButtonFunc, new BoxSelectionDespatchRequest(), bDisablePackageDimensionPrompt)));
                    }
                }
                else
                {
                    //if the note is "unboxed" clear the list anyway
                    var response = await DataService.ClearBoxes(DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID);
                    // The boxes are cleared on the server and locally before the note popup opens,
                    // so the popup starts with an empty note.
                    DespatchSOPVM.Boxes.Clear();
                    // Confirming and cancelling both complete this source with true, so the method
                    // waits for either choice and then continues.
                    var taskCompletionSource = new TaskCompletionSource<bool>();
                    Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PushAsync(new BoxDespatchNote(DespatchSOPVM.Boxes.Count > 0 ? DespatchSOPVM.Boxes[0].Note : "", async (string result) =>
                    {
                        var clearResponse = await DataService.ClearBoxes(DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID);
                        DespatchSOPVM.Boxes.Clear();
                        taskCompletionSource.SetResult(true);
                    }, new System.Action(() =>
                    {
                        taskCompletionSource.SetResult(true);
                    }))));
                    await taskCompletionSource.Task;
                    // Null boxes are passed because the despatch is confirmed as unboxed.
                    await InternalOnConfirm(despatchAllPicked, null, TraceableKits);
                }
            }
            else
            {
                // The "UNBOXED" check ignores case through ToUpper. Any other box opens the
                // dimension page, and a list with none goes straight to confirmation.
                if (DespatchSOPVM.Boxes.Where(w => w.Number.ToUpper() != "UNBOXED").Count() > 0)
                {
                    Device.BeginInvokeOnMainThread(async () => await PushAsync(new BoxDimensionSelection(DespatchSOPVM.Boxes, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, (int)DespatchSOPVM.Boxes?.Count, despatchAllPicked, TraceableKits, BoxSelectionDespatchButtonFunc, new BoxSelectionDespatchRequest(), DespatchSOPVM.IsDisablePackageDimensionPrompt)));
                }
                else
                {
                    await InternalOnConfirm(despatchAllPicked, null, TraceableKits);
                }
            }
        }
        #endregion
    }
}
