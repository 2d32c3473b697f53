/*
 * Shows one batch or serial. It uses the stock item carried on the traceable or, if there is none,
 * loads the item by the stock item ID of the traceable's current bin item. It then picks
 * traceable-stock label definitions, fetches the thumbnail and builds rows with quantities and any
 * dates present. StockItem and LabelDefinitions are filled by the load and read by the image and
 * print commands. The works order command looks up the traceable's source works order among the
 * warehouse's works orders and opens it.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Info tab of the batch/serial enquiry: the traceable and its item as caption/value rows, the
    /// item's thumbnail, label printing and the works order that made it.
    /// </summary>
    public class TraceableItemInfoVM : WHListVM<Tuple<string, string>>, IScanHandler
    {
        /// <summary>
        /// Autofac can supply this delegate, taking the traceable from the caller and the other
        /// constructor parameters from the container.
        /// </summary>
        public delegate TraceableItemInfoVM Factory(TraceableItem traceableItem);

        private readonly TraceableItem TraceableItem;
        private readonly IStockItemCoordinator StockItemCoordinator;
        private List<LabelDefinition> LabelDefinitions = new List<LabelDefinition>();

        private StockItem _stockItem;
        public StockItem StockItem
        {
            get { return _stockItem; }
            set
            {
                if (Equals(_stockItem, value)) return;
                _stockItem = value;
                OnPropertyChanged(nameof(StockItem));
                OnPropertyChanged(nameof(StockImageExists));
            }
        }

        private ImageSource _stockImage;
        public ImageSource StockImage
        {
            get { return _stockImage; }
            set
            {
                if (Equals(_stockImage, value)) return;
                _stockImage = value;
                OnPropertyChanged(nameof(StockImage));
            }
        }

        /// <summary>
        /// False until a stock item has loaded.
        /// </summary>
        public bool StockImageExists => StockItem?.StockImageExists ?? false;
        public bool HasLabelDefinitions => LabelDefinitions.Count > 0;
        /// <summary>
        /// Reads the traceable passed to the constructor, so it is known before any load; a source
        /// works order ID of 0 means no link.
        /// </summary>
        public bool HasWOLinked => TraceableItem.SourceWorksOrderID != 0;

        public override string LoadingMessage => "Loading Batch/Serial";

        public override ICommand ItemSelectedCommand => new Command(() => { });

        public TraceableItemInfoVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, TraceableItem traceableItem) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = sic;
            TraceableItem = traceableItem;
        }

        protected override async Task<IEnumerable<Tuple<string, string>>> LoadDataInternal()
        {
            // The stock item already on the traceable is preferred, which avoids the coordinator
            // lookup.
            StockItem = TraceableItem.StockItem ?? await StockItemCoordinator.GetStockItem(TraceableItem.CurrentBinItem.StockItemID, LoadAction);
            if (StockItem == null)
                return null;

            var labels = await LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.AdHoc);
            // Matching follows the same rules as on the stock item tab, but the target is always
            // TraceableStock; item-specific definitions sort first, then group-specific ones, then
            // generic ones.
            LabelDefinitions = labels.Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == StockItem.ProductGroupID)
                && (c.StockItemID == 0 || c.StockItemID == StockItem.StockItemID) && c.Target == LabelTarget.TraceableStock)
                .OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();
            OnPropertyChanged(nameof(HasLabelDefinitions));

            if (StockItem.StockImageExists)
            {
                var image = await DataService.GetStockItemThumbnailImage(StockItem.ItemCode);
                if (image != null)
                    StockImage = ImageSource.FromStream(() => new MemoryStream(image));
            }

            // Any type other than Serial is captioned Batch. The "0.#####" format keeps up to five
            // decimals and drops trailing zeros, so 12.50000 shows as "12.5" and 3 shows as "3".
            var rows = new List<Tuple<string, string>>
            {
                Tuple.Create(StockItem.TraceableType == TraceableType.Serial ? "Serial" : "Batch", TraceableItem.IdentificationNo),
                Tuple.Create("Code", StockItem.ItemCode),
                Tuple.Create("Name", StockItem.ItemName),
                Tuple.Create("Available", TraceableItem.QuantityAvailable.ToString("0.#####")),
                Tuple.Create("Allocated", TraceableItem.QuantityAllocated.ToString("0.#####"))
            };
            // Date rows are added only when a value is set, so the list has five to eight rows;
            // the "/" in the pattern takes the current culture's date separator.
            if (TraceableItem.SellByDate != null)
                rows.Add(Tuple.Create("Sell By", TraceableItem.SellByDate.Value.ToString("dd/MM/yyyy")));
            if (TraceableItem.UseByDate != null)
                rows.Add(Tuple.Create("Use By", TraceableItem.UseByDate.Value.ToString("dd/MM/yyyy")));
            if (TraceableItem.ReceiptDate != null)
                rows.Add(Tuple.Create("Received", TraceableItem.ReceiptDate.Value.ToString("dd/MM/yyyy")));
            return rows;
        }

        public ICommand ViewImageCommand => new Command(async () =>
        {
            try
            {
                await PushAsync(new ViewStockItemImage(StockItem.ItemCode));
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        });

        /// <summary>
        /// Prints labels for this batch/serial with the first matching ad hoc definition.
        /// </summary>
        public ICommand ActionPickedItems => new Command(async () =>
        {
            try
            {
                var defaultPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                // The request always counts as traceable, and both StockQuantitySelected and the
                // single Serials entry carry the whole available quantity of this identification
                // number.
                await PushAsync(new ConfirmLabelPrinting(new PrintLabelRequest
                {
                    Description = StockItem.ItemCode,
                    Detail = StockItem.ItemName,
                    IsTraceable = true,
                    TraceableType = StockItem.TraceableType,
                    ForeignID = StockItem.StockItemID,
                    Quantity = 1,
                    StockQuantitySelected = TraceableItem.QuantityAvailable,
                    StockItemCode = StockItem.ItemCode,
                    WarehouseID = Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Labels = LabelDefinitions,
                    Serials = new List<PrintLabelRequest.LabelTraceInfo> { new PrintLabelRequest.LabelTraceInfo { IdentificationNo = TraceableItem.IdentificationNo, Quantity = TraceableItem.QuantityAvailable, TraceableType = StockItem.TraceableType } },
                    IsLabelRequiredPerBatch = StockItem.IsLabelRequiredPerBatch,
                    OverrideLabel = LabelDefinitions.First(),
                    Source = PrintLabelRequest.SourceType.StockItem,
                    PrinterName = defaultPrinter?.Value
                }, null, null));
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        });

        /// <summary>
        /// Opens the works order this batch/serial was made on.
        /// </summary>
        public ICommand ActionWorksOrder => new Command(async () =>
        {
            try
            {
                // A null list or no ID match both end in the same "not open" alert.
                var worksOrders = await DataService.GetWorksOrdersAsync(Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID, false);
                var worksOrder = worksOrders?.FirstOrDefault(w => w.WorksOrderID == TraceableItem.SourceWorksOrderID);
                if (worksOrder == null)
                {
                    RequestAlert("Works Order", "The works order of this batch/serial is not open.", "OK", WMSoundPlayer.Sounds.None);
                    return;
                }
                await PushAsync(new ActionWorksOrder(worksOrder));
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        });

        public Task HandleScan(Barcode barcode)
        {
            // Scans are ignored on this tab.
            return Task.CompletedTask;
        }
    }
}
