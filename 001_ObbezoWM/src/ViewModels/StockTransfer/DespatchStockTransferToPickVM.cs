/*
 * Lists the despatch lines still waiting in storage bins (outside pack and pick bins) and opens a
 * pick page for a tapped or scanned line. Lines come from the parent DespatchStockTransferVM,
 * which is reloaded before each refresh and after each pick. Scanning a bin either opens its
 * single line or, when the bin holds several lines, sets BinFilter to narrow the list. A stock
 * item scan then needs that filter to be set, and it opens the first matching line with one unit
 * added. Changing BinFilter re-runs FilterList, which clears the filter again when it leaves no
 * usable lines.
 */
using Acr.UserDialogs;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.StockTransfer;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class DespatchStockTransferToPickVM : WHListVM<PickListItem>, IScanHandler
    {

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

        private IPickCoordinator PickCoordinator;


        /// <summary>
        /// True while a bin filter is set. HandleScan uses it to require a bin scan before a stock
        /// item scan.
        /// </summary>
        private bool _BinFilterVisible;
        public bool BinFilterVisible
        {
            get { return _BinFilterVisible; }
            set
            {
                if (_BinFilterVisible == value) return;
                _BinFilterVisible = value;
                OnPropertyChanged(nameof(BinFilterVisible));
            }
        }

        private string _BinFilter;

        public string BinFilter
        {
            get { return _BinFilter; }
            set
            {
                // Setting a value equal to the current one returns early, which stops FilterList
                // from looping when it clears a filter that is already empty.
                if (string.Equals(_BinFilter, value, StringComparison.Ordinal)) return;

                BinFilterVisible = !string.IsNullOrEmpty(value);
                if (value != _BinFilter)
                {
                    _BinFilter = value;
                    OnPropertyChanged(nameof(BinFilter));
                    FilterList();
                }
            }
        }

        public DespatchStockTransferToPickVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator, DespatchStockTransferVM despatchStockTransferVM)
             : base(ds, repo, errorHandler)
        {
            this.DespatchStockTransferVM = despatchStockTransferVM;
            this.PickCoordinator = pickCoordinator;
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<PickListItem>(async (item) => await PickItem(item));
            }
        }

        public override string LoadingMessage => "Loading Items To Pick";

        protected override void FilterList()
        {
            // The base filter keeps lines with a requested quantity that are in neither a pack bin
            // nor a pick bin.
            ListItems.Filter(c => c.QuantityRequested > 0
            && !c.BinItem.Name.IsAPackBin()
            && !c.BinItem.Name.IsAPickBin());
            // With a filter set, lines are further limited to bins whose name contains it,
            // ignoring case. For example, filter A1 keeps bin A1-03.
            if (!string.IsNullOrEmpty(BinFilter)) ListItems.Filter(c => c.QuantityRequested > 0
            && !c.BinItem.Name.IsAPackBin()
            && !c.BinItem.Name.IsAPickBin()
            && (c.BinItem?.Name).IndexOf(BinFilter, StringComparison.OrdinalIgnoreCase) >= 0);
            // When only PBArea lines remain, the filter is cleared and the setter calls FilterList
            // again. If nothing usable remains then, setting "" equals the stored "", so the
            // recursion stops after one extra pass.
            if (ListItems.Where(l => l.LineType != PickListItem.LineTypeEnum.PBArea).ToList().Count == 0) { BinFilter = ""; }
        }

        public ICommand BinFilterCommand => new Command(() => BinFilter = "");

        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                if (Barcode.Type == BarcodeType.Location)
                {
                    // Bin names are matched exactly against the scanned location name.
                    List<PickListItem> listLines = ListItems.Where(c => c.BinItem.Name == Barcode.DisplayName).ToList();

                    if (listLines.Count == 0)
                    {
                        RequestAlert("Not Required.", "No Items in this Bin are required.", "OK", WMSoundPlayer.Sounds.Error);
                    }
                    else
                    {
                        // When one bin holds several lines, the list is narrowed to that bin
                        // instead of opening a page, and a later stock item scan picks among them.
                        if (listLines.Count > 1)
                        {
                            BinFilter = Barcode.DisplayName;
                        }
                        else
                        {
                            PickListItem oLine = null;

                            var firstOrDefaults = listLines.Where(c => c.QuantityRequested > c.QuantitySelected);
                            var count = firstOrDefaults.Count();

                            if (count > 0)
                            {
                                oLine = firstOrDefaults.First();
                            }
                            else
                            {
                                // pick first line, let user handle exceeding requested qty
                                oLine = listLines.First();
                            }

                            await PickItem(oLine);
                        }
                    }
                }

                if (Barcode.Type == BarcodeType.StockItem)
                {
                    // A stock item scan is accepted only while a bin filter is set, however that
                    // filter was set.
                    if (!BinFilterVisible)
                    {
                        RequestAlert("No Bin Selected", "You must scan the Bin before the Stock Item", "OK", WMSoundPlayer.Sounds.Error);
                        return;
                    }

                    // Lines match by stock item ID and must still have quantity outstanding. For
                    // example, requested 3 and selected 1 qualifies.
                    List<PickListItem> Lines = ListItems.Where(w => w.StockItem?.StockItemID == Barcode.ForeignID
                            && w.QuantityRequested > w.QuantitySelected).ToList();

                    if (Lines.Count == 0)
                    {
                        RequestAlert("Not Required.", "This item is not required or may already be picked", "OK", WMSoundPlayer.Sounds.Warning);
                        return;
                    }

                    PickListItem oLine = Lines.First();

                    // The pick page is pushed first, and then one unit is added to that same line
                    // through its IncreaseQuantityCommand with the scanned barcode.
                    await PickItem(oLine);

                    var firstLine = Lines.First();

                    firstLine.IncreaseQuantityCommand.Execute(Barcode);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// The parent is reloaded first, so that the base refresh, through LoadDataInternal, picks
        /// up fresh lines.
        /// </summary>
        protected override async Task BeforeRefresh()
        {
            await DespatchStockTransferVM.LoadData();
            await base.BeforeRefresh();
        }

        protected override async Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            return await Task.FromResult(DespatchStockTransferVM.PickListItems);
        }

        private async Task PickItem(PickListItem oPickListItem)
        {
            // The page starts at the full requested quantity only for traceable lines whose stock
            // item asks for it, so requested 5 gives 5. Otherwise it starts at 0.
            decimal autoSetPicked = 0;

            if (oPickListItem.StockItem?.AutoSetPickQuantityToReqQty == true && oPickListItem.IsTraceable)
            {
                autoSetPicked = oPickListItem.QuantityRequested;
            }

            // The page posts each pick as a despatch pick for this transfer, and its second
            // callback reloads the parent with true.
            var oPage = new PickItem(oPickListItem,
                async item => await this.DataService.WABPick_PickItem(item, PickListItem.PickTypeEnum.Despatch, DespatchStockTransferVM.StockTransfer.StockTransferID),
                async () => await DespatchStockTransferVM.LoadData(true), false, autoSetPicked);

            oPage.ViewModel.AvailableBoxes = DespatchStockTransferVM.Boxes;
            oPage.ViewModel.CurrentBox = DespatchStockTransferVM.CurrentBox;

            await PushAsync(oPage);
        }
    }
}
