/*
 * Coordinates the creation of a new stock transfer across a details step and an optional items
 * step. Both steps hold a reference back to this object and share its StockTransferModel. The
 * constructor seeds the model with the user's warehouse and today's date, then reads a local
 * setting to decide whether the items step exists at all. Adding items pushes a bin and stock
 * selection page whose callback appends to the items list. Confirming validates the transfer, may
 * ask about despatch and a signature, then posts the model and items to the data service, pops a
 * page, broadcasts "StockTransferDespatched" and may open the despatch page for the created
 * transfer.
 */
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using Rg.Plugins.Popup.Services;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Infrastructure;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.Views.StockTransfer;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    //Main Stock Transfer VM
    public class AddEditStockTransferVM : WHNavigationViewModel
    {
        #region Properties

        private StockTransferModel _StockTransfer;
        /// <summary>
        /// Declared with new, so it hides a StockTransfer member of the base view model; the child
        /// view models read this property.
        /// </summary>
        public new StockTransferModel StockTransfer
        {
            get { return _StockTransfer; }
            set
            {
                if (Equals(_StockTransfer, value))
                    return;
                _StockTransfer = value;
                OnPropertyChanged(nameof(StockTransfer));
            }
        }


        private AddEditStockTransferInfoVM _InfoVM;
        public AddEditStockTransferInfoVM InfoVM
        {
            get { return _InfoVM; }
            private set
            {
                if (Equals(_InfoVM, value))
                    return;
                _InfoVM = value;
                OnPropertyChanged(nameof(InfoVM));
            }
        }


        private AddEditStockTransferItemsVM _ItemsVM;
        public AddEditStockTransferItemsVM ItemsVM
        {
            get { return _ItemsVM; }
            private set
            {
                if (Equals(_ItemsVM, value))
                    return;
                _ItemsVM = value;
                OnPropertyChanged(nameof(ItemsVM));
            }
        }

        private bool _HideAddNewLinesToNewObbezoStockTransfer;
        /// <summary>
        /// Mirrors the local setting of the same key. When it is true the items step is never
        /// created and ItemsVM stays null.
        /// </summary>
        public bool HideAddNewLinesToNewObbezoStockTransfer
        {
            get { return _HideAddNewLinesToNewObbezoStockTransfer; }
            set
            {
                if (_HideAddNewLinesToNewObbezoStockTransfer == value)
                    return;
                _HideAddNewLinesToNewObbezoStockTransfer = value;
                OnPropertyChanged(nameof(HideAddNewLinesToNewObbezoStockTransfer));
            }
        }

        #endregion

        #region Constructors

        public AddEditStockTransferVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(oService, repo, errorHandler)
        {
            try
            {
                // The model must exist before InfoVM is built, because InfoVM's setter notifies
                // StockTransfer, which InfoVM reads from this object.
                StockTransfer = new StockTransferModel();
                StockTransfer.SourceWarehouseName = AppContext.Instance.CurrentUserLogin.WarehouseName;
                // Both dates start at today with the time cut off; for example, an afternoon time
                // becomes midnight of the same day.
                StockTransfer.DespatchDate = DateTime.Now.Date;
                StockTransfer.RequiredDate = DateTime.Now.Date;
                InfoVM = new AddEditStockTransferInfoVM(oService, repo, errorHandler, this);

                // .Result blocks until the repository lookup finishes. A missing setting or an
                // unparsable value leaves result false, so the items step is created by default;
                // for example, "True" gives true but "yes" gives false.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "HideAddNewLinesToNewObbezoStockTransfer").Result?.Value, out bool result);
                HideAddNewLinesToNewObbezoStockTransfer = result;
                if (!HideAddNewLinesToNewObbezoStockTransfer)
                {
                    ItemsVM = new AddEditStockTransferItemsVM(oService, repo, errorHandler, this);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        #endregion

        #region Methods
        public async Task HandleScan(Barcode Barcode, Context context)
        {
            try
            {

                // Only the Items context is handled; scans in the Info context fall through and
                // are ignored.
                switch (context)
                {
                    case Context.Items:
                        {
                            await ItemsVM.HandleScan(Barcode);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        #endregion

        #region Commands
        public enum Context
        {
            Info,
            Items
        }

        public async Task AddTransferItemCommand()
        {
            try
            {
                // Unlike the scan path, no barcode is passed here, and the function type is the
                // despatch one rather than the transfer-scan one.
                await PushAsync(new BinAndStockSelection(AddTransferItemAction, IsSuppressConfirmMessage: true, AutoInvokeSelectStockAction: false, FunctionType: StockQuantityRecord.FunctionTypes.ObbezoStockTransferDespatch));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        public delegate AddEditStockTransferVM Factory();
        /// <summary>
        /// This method is the callback given to each BinAndStockSelection page. Because it is async
        /// void, callers cannot await it, and its own catch reports any error.
        /// </summary>
        public async void AddTransferItemAction(System.Collections.Generic.List<BinItemSelection> items)
        {
            try
            {
                await LoadAction(async () =>
                {
                    // Appends the whole batch in one range with an Add notification, so the bound
                    // list updates for all selected items together.
                    ItemsVM.ListItems.AddRange(items, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                    return;
                }, "Adding stock transfer item");

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private async Task<bool> ValidateOnConfirm()
        {
            try
            {
                // The checks run in order: the description first, then the one-post guard, then
                // the empty-list question. A missing description therefore still raises an alert
                // after a post.
                if (string.IsNullOrEmpty(StockTransfer.Description))
                {
                    RequestAlert("Save", "A description must be entered.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }

                // Refuses without any message while a confirm is in progress or has succeeded,
                // which stops a second tap from posting the transfer twice.
                if (hasAddedNew)
                {
                    return false;
                }

                // The empty-items question is asked only when the items step exists; with that
                // step hidden, an empty transfer passes.
                if (!HideAddNewLinesToNewObbezoStockTransfer && (ItemsVM?.ListItems?.Count ?? 0) == 0)
                {
                    if (!await RequestYesNo("Save", "The stock transfer has no items. Do you wish to continue?"))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                // Rethrows so that ConfirmCommand's catch reports the error.
                throw;
            }
        }

        /// <summary>
        /// Reset when the despatch question is declined or the post fails; otherwise after one
        /// confirm this screen instance will not post again.
        /// </summary>
        bool hasAddedNew;
        public async Task ConfirmCommand()
        {
            try
            {
                if (await ValidateOnConfirm())
                {
                    // The flag is set before any prompt or post, so taps made while the question
                    // or the signature page is open are refused by ValidateOnConfirm.
                    hasAddedNew = true;
                    // This is the same blocking setting read as in the constructor; anything other
                    // than a parsable true skips the signature flow.
                    bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "SignAtStockTransferDespatch").Result?.Value, out bool result);
                    if (result)
                    {
                        // Signing is offered only when items exist. A signed transfer does not
                        // open the despatch page after posting, whereas both unsigned paths do.
                        if (ItemsVM?.ListItems?.Any() ?? false)
                        {
                            var message = "Would you like to despatch this stock transfer?";

                            // The question is shown through a message and answered later, so
                            // ConfirmCommand returns before the user replies; OnCompleted carries
                            // the rest of the flow.
                            MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion()
                            {
                                Title = "Confirm",
                                Question = message,
                                Positive = "Yes",
                                Negative = "No",
                                OnCompleted = async (proceed) =>
                                {
                                    hasAddedNew = proceed;
                                    if (proceed)
                                    {
                                        try
                                        {
                                            await PushAsync(new SignaturePage(async () =>
                                            {
                                                // Runs once the signature page calls back, and posts
                                                // without opening the despatch page afterwards.
                                                await OnSubmitSignatureAction(OpenStockTransferAfterwards: false);
                                            }, StockTransfer));
                                        }
                                        catch (Exception ex)
                                        {
                                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            await OnSubmitSignatureAction(OpenStockTransferAfterwards: true);
                        }
                    }
                    else
                    {
                        //Complete without signature pad
                        await OnSubmitSignatureAction(OpenStockTransferAfterwards: true);
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task OnSubmitSignatureAction(bool OpenStockTransferAfterwards = true)
        {
            StockTransferModel header;
            try
            {
                header = null;
                // The target chosen on the details step is copied into the model only here, just
                // before posting.
                StockTransfer.Destination = InfoVM.TargetWarehouseName;
                await LoadAction(async () =>
                {

                    try
                    {
                        // When the items step is hidden, an empty collection is sent, so the
                        // service always receives a non-null list.
                        header = await DataService.PostNewStockTransfer(StockTransfer, ItemsVM?.ListItems ?? new Models.Classes.FilterableObservableCollection<BinItemSelection>());
                    }
                    catch (Exception ex)
                    {
                        hasAddedNew = false;
                        ErrorHandler.HandleError(ex, "", false);
                    }

                }, "Adding Stock Transfer");

                MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Transfer {header.Reference} Created/Despatched", 3));
                await PopAsync();
                // Sent after the pop; AddEditStockTransferItemsVM subscribes to this name and
                // reloads its list.
                Xamarin.Forms.MessagingCenter.Send<Object>(new object(), "StockTransferDespatched");
                if (OpenStockTransferAfterwards)
                {
                    // The despatch page receives the header returned by the service, not the local
                    // model.
                    await PushAsync(new DespatchStockTransfer(header));
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }

        }


        #endregion

    }
}
