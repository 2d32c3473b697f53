/*
 * Shows the despatch lines of a stock transfer that sit in pick bins, and lets the user pack them
 * all in one step. Lines are taken from the parent DespatchStockTransferVM's PickListItems rather
 * than loaded separately. The Actions command offers the pack-all choice. Confirming it fills each
 * line's selected quantity and box, ValidatePacking checks serials and that lines exist, and the
 * lines are posted through the data service. The parent is then reloaded. Scans and item taps do
 * nothing here.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.StockTransfer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class DespatchStockTransferToPackVM : WHListVM<PickListItem>, IScanHandler
    {
        const string PACK_ALL = "Pack All Picked Items";

        const string CANCEL = "Cancel";

        /// <summary>
        /// The parent view model supplies the lines, the current box and the transfer, and it is
        /// reloaded after packing.
        /// </summary>
        DespatchStockTransferVM despatchStockTransferVM;
        public DespatchStockTransferVM DespatchStockTransferVM
        {
            get { return despatchStockTransferVM; }
            set
            {
                if (Equals(despatchStockTransferVM, value)) return;
                despatchStockTransferVM = value;
                OnPropertyChanged(nameof(DespatchStockTransferVM));
            }
        }

        /// <summary>
        /// Lines that have a qty for picking
        /// </summary>
        private IEnumerable<PickListItem> ToPackListItems => ListItems.Where(c => c.QuantityRequested > 0).ToList();

        /// <summary>
        /// True when any line with a requested quantity already has a selected quantity or
        /// traceable items. For example, a line with QuantitySelected 2 counts even if it has no
        /// serials.
        /// </summary>
        protected override bool HasUnsavedChanged => ToPackListItems.Where(c => c.QuantitySelected > 0 || c.TraceableItems.Count > 0).Count() > 0;

        public override string LoadingMessage => "Loading Picked Lines";


        /// <summary>
        /// An error while assigning the parent is reported to the container's error handler instead
        /// of failing construction.
        /// </summary>
        public DespatchStockTransferToPackVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, DespatchStockTransferVM despatchStockTransferVM)
             : base(ds, repo, errorHandler)
        {
            try
            {
                this.DespatchStockTransferVM = despatchStockTransferVM;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Hands back the parent's PickListItems without loading anything. On an exception the
        /// error is reported and null is returned.
        /// </summary>
        protected override async Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            try
            {
                return DespatchStockTransferVM.PickListItems;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            return null;
        }

        protected override void FilterList()
        {
            try
            {
                // Only lines that still have a requested quantity and lie in a pick bin are shown.
                // The pick view excludes these same pick-bin lines.
                ListItems.Filter(c => c.QuantityRequested > 0 && c.BinItem.Name.IsAPickBin());
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Barcode scans are accepted but ignored on this screen.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
        }

        /// <summary>
        /// Tapping a line has no effect, so packing goes only through the Actions command.
        /// </summary>
        public override ICommand ItemSelectedCommand =>
            new Command(() =>
            {

            });

        /// <summary>
        /// Builds a choice sheet from whichever actions can run now, and offers only Cancel when
        /// none can. Only a result found in the dictionary runs its command, so Cancel or any other
        /// result does nothing.
        /// </summary>
        public ICommand ActionPackedItems =>
            new Models.Classes.NoOverlapCommand(new Command(() =>
            {
                try
                {
                    Dictionary<string, ICommand> actions = new Dictionary<string, ICommand>();

                    if (ConfirmAllCommand.CanExecute(null))
                        actions.Add(PACK_ALL, ConfirmAllCommand);

                    MessagingService.Current.SendMessage<MessagingServiceChoice>("DisplayBlockingQuestion", new MessagingServiceChoice
                    {
                        Items = actions.Keys.ToArray(),
                        Title = "Actions",
                        Cancel = CANCEL,
                        OnCompleted = (result) =>
                        {
                            if (actions.Keys.Contains(result))
                                actions[result].Execute(null);
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
            }));

        /// <summary>
        /// Each read of this property creates a new command. Errors from OnConfirm are reported
        /// rather than thrown.
        /// </summary>
        public ICommand ConfirmAllCommand =>
            new Command(async () =>
            {
                try
                {
                    await OnConfirm();
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
            });



        private async Task OnConfirm()
        {
            try
            {
                bool confirmed = false;
                // When a box is open, the prompt names it by its container type name and number,
                // so the user sees where the items will go.
                if (DespatchStockTransferVM.CurrentBox != null)
                    confirmed = await RequestYesNo("Pack All Items", "Are you sure you want to pack all picked items into " + Enum.GetName(typeof(Models.Classes.Enums.ShippingContainerType), DespatchStockTransferVM.CurrentBox.ShippingContainerType) + " '" + DespatchStockTransferVM.CurrentBox.Number + "'?");
                else
                    confirmed = await RequestYesNo("Pack All Items", "Are you sure you want to pack all picked items?");

                if (confirmed)
                {
                    // Every line is set to its full requested quantity before validation runs, so
                    // ValidatePacking and the post both see these quantities. For example, a line
                    // requesting 4 with 1 selected becomes 4.
                    foreach (var item in ToPackListItems)
                    {
                        item.QuantitySelected = item.QuantityRequested;

                        // Box details are copied only when a current box with a number exists.
                        // Otherwise each line keeps the package fields it already had.
                        if (DespatchStockTransferVM.CurrentBox != null && !string.IsNullOrEmpty(DespatchStockTransferVM.CurrentBox.Number))
                        {
                            item.PackageID = DespatchStockTransferVM.CurrentBox.ShippingContainerID;
                            item.PackageNumber = DespatchStockTransferVM.CurrentBox.Number;
                            item.ShippingContainerType = DespatchStockTransferVM.CurrentBox.ShippingContainerType;
                        }
                    }

                    if (await ValidatePacking())
                    {
                        var results = null as PickItemResult;

                        await LoadAction(async () =>
                        {
                            // ToPackListItems is evaluated again here, so the posted list holds
                            // the lines after their quantities were set above.
                            results = await DataService.PostPackListItems
                            (
                                ToPackListItems.ToList(),
                                 PickListItem.PickTypeEnum.Despatch,
                                 DespatchStockTransferVM.StockTransfer.StockTransferID
                             );
                        }, "Packing Stock Transfer", null);

                        // The parent is reloaded after the post and before the success toast, so
                        // views built on its lines show the packed state.
                        await DespatchStockTransferVM.LoadData(true);

                        MessagingService.Current.SendMessage<ToastRequest>("DisplayToast",
                                     new ToastRequest(ToastRequest.ToastType.Success,
                                     "Success", "Stock Transfer " + DespatchStockTransferVM.StockTransfer.Reference + " Packed", 3));
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Returns false with an alert when any line has mismatched serials or when no line has a
        /// requested quantity. Otherwise it returns true.
        /// </summary>
        private async Task<bool> ValidatePacking(bool despatchAllPicked = false)
        {
            try
            {
                if (ToPackListItems.Any(c => c.InvalidSerials))
                {
                    var invalidLine = ToPackListItems.Where(w => w.InvalidSerials).FirstOrDefault();
                    if (invalidLine != null)
                    {
                        int line = ToPackListItems.IndexOf(invalidLine) + 1;
                        RequestAlert("Stock Transfer Pack Error", $"Serial Number quantity does not match selected quantity for item {invalidLine.ItemCode} at line {line.ToString("0")}.",
                            "OK", WMSoundPlayer.Sounds.Attention);
                    }
                    else
                        RequestAlert("Stock Transfer Pack Error", $"Serial Number quantity does not match selected quantity for one or more line(s).",
                            "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }

                // The task source is completed in both branches before the await, so the await
                // below returns at once with the chosen result.
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

                if (ToPackListItems.Count() == 0)
                {
                    RequestAlert("Error", "No Pick Items Selected", "OK", Classses.WMSoundPlayer.Sounds.Attention);
                    tcs.TrySetResult(false);
                }
                else
                    tcs.TrySetResult(true);


                return await tcs.Task;
            }
            catch
            {
                throw;
            }
        }
    }
}
