/*
 * Drives the kit-building screen. It loads a kit's lines for the current user's warehouse and
 * splits them into an allocated list and a picked list, held by two child view models. Building is
 * allowed only when nothing is left in the allocated list. The build command fills the shared
 * Request and opens an AddStock page, which calls back into BookAction. BookAction posts the build
 * and broadcasts "KitBuiltOrDisassembled", whose subscription prints labels. Kit must be set
 * before LoadData or the build command runs, because both read its members directly.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Kitting;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Objects.Kitting.Requests;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms.Internals;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.Kitting
{
    public class BuildKitVM : WHNavigationViewModel
    {
        /// <summary>
        /// One builder instance is mutated in place by BuildKitCommand, handed to AddStock and
        /// later read for label printing; it is not reset between builds.
        /// </summary>
        private PostKitRequestBuilder _request = new PostKitRequestBuilder();

        public PostKitRequestBuilder Request
        {
            get => _request;
            set
            {
                if (Equals(_request, value))
                {
                    return;
                }

                _request = value;
                OnPropertyChanged();
            }
        }

        private Kit _kit;

        /// <summary>
        /// LoadData, BuildKitCommand, BookAction and PrintKitLabels' caller all rely on this being
        /// the kit being built.
        /// </summary>
        public Kit Kit
        {
            get => _kit;
            set
            {
                if (Equals(_kit, value))
                {
                    return;
                }

                _kit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selects which list a scan is meant for; HandleScan acts only on Allocated.
        /// </summary>
        public enum Context
        {
            Allocated,
            Picked,
        }

        /// <summary>
        /// Both child view models are resolved from the Autofac container when this view model is
        /// created and are disposed together with it in Dispose.
        /// </summary>
        public AllocatedKitLinesVM Allocated { get; } = AppContainer.Container.Resolve<AllocatedKitLinesVM>();
        public PickedKitLinesVM Picked { get; } = AppContainer.Container.Resolve<PickedKitLinesVM>();

        public BuildKitVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = sic;

            // Any "KitLinesRefresh" message reloads both lists from the data service.
            AddSubscription("KitLinesRefresh", async service =>
            {
                await LoadData();
            });

            // The payload is cast to PostKitRequestBuilder, matching what BookAction sends; it is
            // the same builder that holds the stock item and traceable items used for the labels.
            AddSubscription("KitBuiltOrDisassembled", async (kitRequest) =>
            {
                await PrintKitLabels((PostKitRequestBuilder)kitRequest);
            });
        }

        /// <summary>
        /// Becomes true only once no line remains outside a pick bin. LoadData raises the change
        /// after pushing new lists, so bound controls re-read it.
        /// </summary>
        public bool CanBuildKit => Allocated.ListItems.Count == 0;

        private List<PickListItem> KitLines;
        private IStockItemCoordinator StockItemCoordinator
        {
            get => _stockItemCoordinator;
            set
            {
                if (Equals(_stockItemCoordinator, value))
                {
                    return;
                }

                _stockItemCoordinator = value;
                OnPropertyChanged();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // Nesting the two LoadAction calls shows both lists' loading messages while a
                // single fetch fills both.
                await Picked.LoadAction(async () =>
                {
                    await Allocated.LoadAction(async () =>
                    {
                        var warehouse = await AppContext.Instance.GetCurrentUserLogin();
                        KitLines = await DataService.GetKitLines(warehouse.WarehouseID, Kit.KitID);
                        // Groups on a boolean key. Lines whose bin is not a pick bin (key false)
                        // go to Allocated, sorted by bin name, and pick-bin lines (key true) go to
                        // Picked. If every line falls on one side, FirstOrDefault finds no group
                        // for the other side and that list receives null.
                        var lines = KitLines.GroupBy(c => c.BinItem.Name.IsAPickBin());

                        await Allocated.PushData(lines.FirstOrDefault(c => !c.Key)?.OrderBy(c => c.BinItem.Name));
                        await Picked.PushData(lines.FirstOrDefault(c => c.Key)?.ToList());

                        // The property change is posted to the main thread so bindings update
                        // there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OnPropertyChanged("CanBuildKit");
                        });
                    }, Allocated.LoadingMessage);
                }, Picked.LoadingMessage);
            }
            catch (Exception ex)
            {
                // Load failures are shown as an alert and not rethrown, so subscribers awaiting
                // LoadData continue.
                MessagingService.Current.SendMessage("DisplayAlert",
                    new MessagingServiceAlert { Title = "Error", Message = ex.Message, Cancel = "OK" });
            }
        }

        private IStockItemCoordinator _stockItemCoordinator;

        /// <summary>
        /// A new Command is created on every read. It works from the Kit property rather than its
        /// parameter: it looks up the finished item and sets the expected quantity to the kit's
        /// finished quantity.
        /// </summary>
        public ICommand BuildKitCommand => new Command<Kit>(async item =>
        {
            Request.StockItem = await StockItemCoordinator.GetStockItem(Kit.FinishedItemID, LoadAction);
            Request.StockUnitExpectedQuantity = Kit.FinishedItemQuantity;
            // If the finished item normally needs a scan, the flag is cleared on this stock item
            // and the request is marked to ignore enforcement.
            if (Request.StockItem.RequiresScan)
            {
                Request.StockItem.RequiresScan = false;
                Request.IsIgnoreEnforcement = true;
            }

            Request.IsIgnoreDefaultBinToUnspecified = true;
            // AddStock receives BookAction as its booking callback, so booking runs here with the
            // same Request.
            await PushAsync(new AddStock(AddStockMode.Navigation, BookAction, Request));
        });

        public async Task<AddStockActionResult> BookAction(PostAddStockRequestBuilder Request)
        {
            //Kit specific part
            var kitRequestBuilder = Request as PostKitRequestBuilder;
            // The cast expects AddStock to hand back the PostKitRequestBuilder passed in by
            // BuildKitCommand.
            var kitRequest = kitRequestBuilder.CreateRequest(Kit.KitID);
            await LoadAction(async () => await DataService.BuildKit(kitRequest), "Building Kit");

            MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Kit {Kit.KitReference} has been built.", 3));

            await PopAsync();
            // ForeignID is set before the broadcast so the label request built from this builder
            // carries the kit's ID.
            Request.ForeignID = Kit.KitID;
            MessagingCenter.Send((object)Request, "KitBuiltOrDisassembled");
            this.PopAsync();

            return new AddStockActionResult();
        }


        /// <summary>
        /// Scans in the Picked context are ignored.
        /// </summary>
        public async Task HandleScan(Barcode Barcode, Context context)
        {
            if (context == Context.Allocated)
            {
                await Allocated.HandleScan(Barcode);
            }
        }

        /// <summary>
        /// The base is disposed first, then both child lists.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Allocated.Dispose();
            Picked.Dispose();
        }

        public async Task PrintKitLabels(PostKitRequestBuilder Request)
        {
            try
            {
                // Reads every label definition in the Kit context; the filter below narrows them
                // to the built item.
                var labels = LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.Kit).Result;

                var labelTarget = LabelTools.GetLabelTarget(Request.StockItem);

                // A definition with ProductGroupID or StockItemID of 0 matches any item. Sorting
                // by StockItemID, then ProductGroupID, puts the most specific match first, e.g.
                // item 12 outranks group 5 alone; First() below is then used as OverrideLabel.
                var LabelDefinitions = labels.Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == Request.StockItem?.ProductGroupID) &&
                                                         (c.StockItemID == 0 || c.StockItemID == Request.StockItem?.StockItemID) &&
                                                         c.Target == labelTarget).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();

                // With no matching definition, no page is shown and the method returns at once.
                if (LabelDefinitions.Any())
                {
                    // The page's completion callback or its Disappearing event completes this
                    // source. TrySetResult makes whichever comes second a no-op, so the method
                    // waits until the user is done either way.
                    var tcs = new TaskCompletionSource<bool>();
                    var printer = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                    // For a traceable item the label quantity is 1; otherwise it is the expected
                    // quantity truncated to int, e.g. 4.0 becomes 4. Each traceable line becomes
                    // one serial entry.
                    var confirmationPage = new ConfirmLabelPrinting(new PrintLabelRequest
                    {
                        Description = Request.StockItem?.ItemCode,
                        Detail = Request.StockItem?.ItemName,
                        IsTraceable = Request.StockItem?.IsTraceable ?? false,
                        TraceableType = Request.StockItem?.TraceableType ?? TraceableType.None,
                        Serials = Request.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo
                        {
                            IdentificationNo = d.IdentificationNo,
                            Quantity = d.QuantitySelected,
                            TraceableType = d.TraceableTypeEnum,
                            UseByDate = d.UseByDate,
                            SellByDate = d.SellByDate,
                            TraceItemBatchAttributes = d.TraceItemBatchAttributes,
                        }).ToList(),
                        ForeignID = Request.ForeignID,
                        Quantity = Request.StockItem?.IsTraceable ?? false
                            ? 1
                            : (int)Request.StockUnitExpectedQuantity,
                        QuantityMultiple = 1,
                        StockItemCode = Request.StockItem?.ItemCode ?? "",
                        WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID,
                        Source = PrintLabelRequest.SourceType.Kit,
                        Labels = LabelDefinitions,
                        IsLabelRequiredPerBatch = Request.StockItem?.IsLabelRequiredPerBatch ?? false,
                        OverrideLabel = LabelDefinitions.First(),
                        SessionGuid = Guid.NewGuid().ToString(),
                        PrinterName = printer?.Value
                    }, () =>
                    {
                        tcs.TrySetResult(true);
                    });

                    confirmationPage.Disappearing += (s, e) =>
                    {
                        tcs.TrySetResult(true);
                    };

                    await PushAsync(confirmationPage);
                    await tcs.Task;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
