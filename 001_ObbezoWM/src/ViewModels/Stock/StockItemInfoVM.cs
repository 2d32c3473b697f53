/*
 * Loads one stock item by ID through the coordinator, then picks the ad hoc label definitions that
 * fit it, fetches its thumbnail when the item says one exists, and returns seven caption/value
 * rows for the list. StockItem, StockImage and LabelDefinitions are all set by LoadDataInternal
 * and read later by the commands, so the image, photo and print commands expect a load to have set
 * StockItem first. The photo command uploads the picture, sets the item's image flag, saves the
 * item locally and calls LoadData again. Text typed into the traceables search box is handed to
 * StockTraceablesViewModel.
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
using Obbezo.WM.Views.Stock;
using Plugin.Media;
using Plugin.Media.Abstractions;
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
    /// Info tab of the stock item enquiry: the item's details as caption/value rows, its thumbnail
    /// (or a photo button when it has none) and label printing.
    /// </summary>
    public class StockItemInfoVM : WHListVM<Tuple<string, string>>, IScanHandler
    {
        /// <summary>
        /// Autofac can supply this delegate, taking itemID from the caller and filling the other
        /// constructor parameters from the container.
        /// </summary>
        public delegate StockItemInfoVM Factory(long itemID);

        private readonly long ItemID;
        private readonly IStockItemCoordinator StockItemCoordinator;
        /// <summary>
        /// Starts as an empty list rather than null, so HasLabelDefinitions is false before any
        /// load.
        /// </summary>
        private List<LabelDefinition> LabelDefinitions = new List<LabelDefinition>();

        public StockTraceablesVM StockTraceablesViewModel { get; set; }

        /// <summary>
        /// The search box of the traceables tab, which filters the traceables view model.
        /// </summary>
        private string _traceableFilterText;
        public string TraceableFilterText
        {
            get { return _traceableFilterText; }
            set
            {
                // Setting the same text again neither filters again nor raises a change; while
                // StockTraceablesViewModel is null the text is still stored but nothing is
                // filtered.
                if (_traceableFilterText == value) return;
                _traceableFilterText = value;
                StockTraceablesViewModel?.ApplyFilter(value);
                OnPropertyChanged(nameof(TraceableFilterText));
            }
        }

        private StockItem _stockItem;
        public StockItem StockItem
        {
            get { return _stockItem; }
            set
            {
                // StockImageExists and EnablePhoto are computed from StockItem, so their changes
                // are raised here as well.
                if (Equals(_stockItem, value)) return;
                _stockItem = value;
                OnPropertyChanged(nameof(StockItem));
                OnPropertyChanged(nameof(StockImageExists));
                OnPropertyChanged(nameof(EnablePhoto));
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
        /// False until an item has loaded.
        /// </summary>
        public bool StockImageExists => StockItem?.StockImageExists ?? false;
        public bool EnablePhoto => StockItem != null;
        public bool HasLabelDefinitions => LabelDefinitions.Count > 0;

        public override string LoadingMessage => "Loading Stock Item";

        /// <summary>
        /// Tapping a row does nothing.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command(() => { });

        public StockItemInfoVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, long itemID) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = sic;
            ItemID = itemID;
        }

        protected override async Task<IEnumerable<Tuple<string, string>>> LoadDataInternal()
        {
            // If no item comes back, the method returns null rows and leaves the label list and
            // image as they were.
            StockItem = await StockItemCoordinator.GetStockItem(ItemID, LoadAction);
            if (StockItem == null)
                return null;

            var labels = await LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.AdHoc);
            var target = LabelTools.GetLabelTarget(StockItem);
            // A definition with ProductGroupID or StockItemID of 0 matches any item, and a
            // non-zero one must equal the item's. Sorting both IDs descending puts item-specific
            // definitions first. For item 42 in group 5, the matches (0,5), (42,0) and (0,0) order
            // as (42,0), (0,5), (0,0).
            LabelDefinitions = labels.Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == StockItem.ProductGroupID)
                && (c.StockItemID == 0 || c.StockItemID == StockItem.StockItemID) && c.Target == target)
                .OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();
            // HasLabelDefinitions is computed from the list, so its change must be raised after
            // the list is replaced.
            OnPropertyChanged(nameof(HasLabelDefinitions));

            if (StockItem.StockImageExists)
            {
                // The thumbnail is requested only when the flag is set; a null result leaves the
                // previous StockImage showing.
                var image = await DataService.GetStockItemThumbnailImage(StockItem.ItemCode);
                if (image != null)
                    StockImage = ImageSource.FromStream(() => new MemoryStream(image));
            }

            // The rows are fixed, and a null field passes through as an empty value; Traceable
            // shows the enum name.
            return new List<Tuple<string, string>>
            {
                Tuple.Create("Code", StockItem.ItemCode),
                Tuple.Create("Name", StockItem.ItemName),
                Tuple.Create("Description", StockItem.ItemDescription),
                Tuple.Create("Product Group", StockItem.ProductGroup),
                Tuple.Create("Supplier Part Number", StockItem.SupplierPartNumber),
                Tuple.Create("Unit", StockItem.StockUOMName),
                Tuple.Create("Traceable", StockItem.TraceableType.ToString())
            };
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
        /// Takes a photo and sends it as the item's default image.
        /// </summary>
        public ICommand ActionPhoto => new Command(async () =>
        {
            try
            {
                // The plugin is initialised before its camera flags are read.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    RequestAlert("No Camera", "No camera available.", "OK", WMSoundPlayer.Sounds.None);
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { CompressionQuality = 92, Directory = "Obbezo Barcoding" });
                // A cancelled capture gives null, so nothing is uploaded.
                if (file == null)
                    return;

                // After the upload, the flag is set and written to the local repository, so the
                // next load sees it and requests the thumbnail.
                await LoadAction(async () => await DataService.AddDefaultImage(StockItem.ItemCode, file.GetStream()), "Saving Image");
                StockItem.StockImageExists = true;
                await LocalRepo.Update(StockItem, false);
                await LoadData(true);
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        });

        /// <summary>
        /// Prints the item's labels with the first matching ad hoc definition.
        /// </summary>
        public ICommand ActionPickedItems => new Command(async () =>
        {
            try
            {
                // PrinterName stays null when no such setting is stored.
                var defaultPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                // OverrideLabel takes the first definition, which after the load's ordering is the
                // most specific one, and a single label is requested.
                await PushAsync(new ConfirmLabelPrinting(new PrintLabelRequest
                {
                    Description = StockItem.ItemCode,
                    Detail = StockItem.ItemName,
                    IsTraceable = StockItem.IsTraceable,
                    TraceableType = StockItem.TraceableType,
                    ForeignID = StockItem.StockItemID,
                    Quantity = 1,
                    StockQuantitySelected = 1,
                    StockItemCode = StockItem.ItemCode,
                    WarehouseID = Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Labels = LabelDefinitions,
                    OverrideLabel = LabelDefinitions.First(),
                    Source = PrintLabelRequest.SourceType.StockItem,
                    PrinterName = defaultPrinter?.Value
                }, null, null));
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        });

        /// <summary>
        /// Scans on the info tab show nothing new: the enquiry is for one item.
        /// </summary>
        public Task HandleScan(Barcode barcode)
        {
            return Task.CompletedTask;
        }
    }
}
