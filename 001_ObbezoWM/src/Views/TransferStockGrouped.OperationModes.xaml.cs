/*
 * Code-behind for the grouped stock transfer page, which connects the XAML controls to
 * TransferStockGroupedVM and passes every user action on to it. The constructor gives the view
 * model the item list and resets its HandledScanResult flag. Each time the page appears,
 * OnAppearing picks the command for the container button from ActionForNewContainerButton. It then
 * builds a column header for the list, chosen by the view model's OperationMode. The tap handlers
 * share one pattern: ignore the tap while the view model is busy, otherwise clear
 * HandledScanResult and call the matching MenuPressed method. The two reset helpers switch the
 * transfer-from and transfer-to controls on or off.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using Plugin.Media.Abstractions;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferStockGrouped : ViewPage<TransferStockGroupedVM>, IScanHandler, IShippingContainer
    {
        #region Binding

        /// <summary>
        /// Exposes the Picker inside the TransferFromPicker wrapper control, so outside code can
        /// reach the picker itself instead of the wrapper.
        /// </summary>
        public Picker PickerTransferFrom => TransferFromPicker.Picker;

        public Picker PickerTransferTo => TransferToPicker.Picker;

        #endregion

        #region Views

        /// <summary>
        /// Returns the page to its plain state: the header text is taken again from the view model,
        /// and both the source and destination labels and pickers are hidden, along with
        /// AnalyzeDestinationBinLocation.
        /// </summary>
        private void ResetView()
        {
            HeaderLabel.Text = ViewModel.HeaderLabel;
            AnalyzeDestinationBinLocation.IsVisible = false;

            LabelTransferFrom.IsVisible = false;
            TransferFromPicker.IsVisible = false;
            LabelTransferTo.IsVisible = false;
            TransferToPicker.IsVisible = false;
        }

        /// <summary>
        /// Shows only the source label and picker. It does not touch the destination label or
        /// picker, so they keep whatever visibility they had before.
        /// </summary>
        private void ResetViewForPickers()
        {
            HeaderLabel.Text = ViewModel.HeaderLabel;
            AnalyzeDestinationBinLocation.IsVisible = false;

            LabelTransferFrom.IsVisible = true;
            TransferFromPicker.IsVisible = true;
            // With items present, the first one is preselected; for example, 3 items gives
            // SelectedIndex 0. With 0 items the selection is left unchanged. A list count is never
            // negative, so the two cases cover every value.
            switch (TransferFromPicker.Items.Count)
            {
                case int n when (n > 0):
                    {
                        TransferFromPicker.SelectedIndex = 0;
                        break;
                    }
                case int n when (n == 0):
                    {
                        break;
                    }
            }
        }

        #endregion

        #region Lifecycle

        public TransferStockGrouped()
        {
            InitializeComponent();

            // Clears the selection as soon as a row is selected, so no row stays highlighted and
            // tapping the same row again counts as a new selection.
            ItemsListView.ItemSelected += (sender, e) => ItemsListView.SelectedItem = null;
            ViewModel.HandledScanResult = false;

            // Must run after InitializeComponent, because ItemsListView is only created when the
            // XAML is loaded. Before that the view model would receive null.
            ViewModel.SelectionListView = ItemsListView;
        }

        /// <summary>The on appearing</summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only MakeContainerRecallable selects the recall command. Any other value falls
            // through to the add-from-barcode command. Both branches set the same icon, so only
            // the command differs.
            switch (this.ActionForNewContainerButton)
            {
                case ActionForNewShippingContainerButton.MakeContainerRecallable:
                    {
                        this.AddContainerButton.Command = ViewModel.MakeContainerRecallableCommand;
                        this.AddContainerButton.Image = "BarcodeButtonIcon";
                        break;
                    }
                default:
                    {
                        this.AddContainerButton.Command = ViewModel.AddContainerFromBarcodeCommand;
                        this.AddContainerButton.Image = "BarcodeButtonIcon";
                        break;
                    }
            }

            // Runs on every appearance. The first group of modes leaves the list header unchanged.
            // Two further groups add a header with different column labels. Any OperationModes
            // value not listed here throws NotImplementedException, so a new mode must be added to
            // one of these groups or the page fails every time it appears.
            switch (ViewModel.OperationMode)
            {
                case TransferStockGroupedVM.OperationModes.AssignCombined:
                case TransferStockGroupedVM.OperationModes.AssignTechnical:
                case TransferStockGroupedVM.OperationModes.AssignFixed:
                case TransferStockGroupedVM.OperationModes.AssignBinLocation:
                case TransferStockGroupedVM.OperationModes.CombinedToNewBinLocation:
                case TransferStockGroupedVM.OperationModes.TechnicalToNewBinLocation:
                case TransferStockGroupedVM.OperationModes.FixedToNewBinLocation:
                case TransferStockGroupedVM.OperationModes.BinLocationToNewBinLocation:
                case TransferStockGroupedVM.OperationModes.AssignBinLocationOrCombined:
                case TransferStockGroupedVM.OperationModes.TechnicalToTechnical:
                case TransferStockGroupedVM.OperationModes.FixedToFixed:
                case TransferStockGroupedVM.OperationModes.CombinedToCombined:
                case TransferStockGroupedVM.OperationModes.CreateStockGrouped:
                case TransferStockGroupedVM.OperationModes.BinLocationToBinLocationMultipleBatch:
                case TransferStockGroupedVM.OperationModes.CombinedToCombinedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.TechnicalToTechnicalMultipleBatch:
                case TransferStockGroupedVM.OperationModes.FixedToFixedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.StockReclassificationMultipleBatch:
                case TransferStockGroupedVM.OperationModes.CombinedToFixedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.FixedToCombinedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.TechnicalToFixedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.FixedToTechnicalMultipleBatch:
                case TransferStockGroupedVM.OperationModes.CombinedToTechnicalMultipleBatch:
                case TransferStockGroupedVM.OperationModes.TechnicalToCombinedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.TechnicalToBinLocationMultipleBatch:
                case TransferStockGroupedVM.OperationModes.FixedToBinLocationMultipleBatch:
                case TransferStockGroupedVM.OperationModes.BinLocationToFixedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.BinLocationToTechnicalMultipleBatch:
                case TransferStockGroupedVM.OperationModes.BinLocationToCombinedMultipleBatch:
                case TransferStockGroupedVM.OperationModes.CombinedToBinLocationMultipleBatch:
                case TransferStockGroupedVM.OperationModes.TechnicalToShippingContainer:
                case TransferStockGroupedVM.OperationModes.DirectStockReclassification:
                case TransferStockGroupedVM.OperationModes.BinLocationToShippingContainer:
                case TransferStockGroupedVM.OperationModes.ShippingContainerToShippingContainerNoHandling:
                case TransferStockGroupedVM.OperationModes.UndoAssignWithRecall:
                case TransferStockGroupedVM.OperationModes.UndoAssignWithRecallMultipleBatch:
                case TransferStockGroupedVM.OperationModes.ReserveInspectionRetoure:
                case TransferStockGroupedVM.OperationModes.ReserveInspectionRetoureWithRecall:
                case TransferStockGroupedVM.OperationModes.ReserveInspectionRetoureMultipleBatch:
                case TransferStockGroupedVM.OperationModes.ReserveInspectionRetoureWithRecallMultipleBatch:
                case TransferStockGroupedVM.OperationModes.ReserveInspectionRetourePartialMultipleBatch:
                    {
                        break;
                    }

                case TransferStockGroupedVM.OperationModes.TransferSingleBin:
                case TransferStockGroupedVM.OperationModes.TransferSingleBinMultipleBatch:
                case TransferStockGroupedVM.OperationModes.TransferBetweenBinsOrShippingContainers:
                case TransferStockGroupedVM.OperationModes.TransferBetweenBinsOrShippingContainersMultipleBatch:
                    {
                        // OnAppearing runs each time the user returns to the page. The null check
                        // makes sure the header is built only once and not replaced on later
                        // appearances.
                        if (ItemsListView.Header == null)
                        {
                            // set the table header
                            var header = new BinItemHeader { BindingContext = this.BindingContext };
                            // In this group the first column is labeled "Von" and the second
                            // "Nach".
                            header.FirstReferenceLabel = "Von";
                            header.SecondReferenceLabel = "Nach";

                            ItemsListView.Header = header;
                        }

                        break;
                    }
                case TransferStockGroupedVM.OperationModes.TransferSingleBinAsOne:
                case TransferStockGroupedVM.OperationModes.CommissioningMovement:
                case TransferStockGroupedVM.OperationModes.QualitySingleBinMovement:
                    {
                        if (ItemsListView.Header == null)
                        {
                            // set the table header
                            var header = new BinItemHeader { BindingContext = this.BindingContext };
                            // In this group the column order is reversed compared with the
                            // transfer modes: "An" comes first and "Von" second.
                            header.FirstReferenceLabel = "An";
                            header.SecondReferenceLabel = "Von";

                            ItemsListView.Header = header;
                        }

                        break;
                    }
                default:
                    {
                        throw new NotImplementedException("not implemented operation mode");
                    }
            }
        }

        #endregion

        #region Events

        /// <summary>The cancel transfer tapped</summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The e</param>
        public void CancelTransferTapped(object sender, EventArgs e)
        {
            // Taps are ignored while the view model is busy, so a second menu action cannot start
            // while one is still running.
            if (ViewModel.IsBusy)
            {
                return;
            }

            // HandledScanResult is cleared before every menu action, as in the constructor. All
            // the tap handlers below follow the same order: busy check, flag reset, then the view
            // model call.
            ViewModel.HandledScanResult = false;
            ViewModel.MenuPressedInformationParameterless();
        }

        /// <summary>The transfer to new table tapped</summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The e</param>
        public void TransferToNewTableTapped(object sender, EventArgs e)
        {
            if (ViewModel.IsBusy)
            {
                return;
            }

            ViewModel.HandledScanResult = false;
            // Goes through the same busy guard and flag reset as the other handlers, then moves on
            // to choosing a new bin.
            ViewModel.MenuPressedGoToNewBin();
        }

        public void TransferToShippingContainerTapped(object sender, EventArgs e)
        {
            if (ViewModel.IsBusy)
            {
                return;
            }

            ViewModel.HandledScanResult = false;
            // Same pattern as the new-bin handler, but it calls the view model's
            // new-shipping-container action.
            ViewModel.MenuPressedGoToNewShippingContainer();
        }

        /// <summary>The transfer stock tapped</summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The e</param>
        public void TransferStockTapped(object sender, EventArgs e)
        {
            if (ViewModel.IsBusy)
            {
                return;
            }

            ViewModel.HandledScanResult = false;
            // Same guard and reset, then calls the view model's take-from-bin action.
            ViewModel.MenuPressedTakeFromBin();
        }


        /// <summary>
        /// The handler body is empty, so a press on the layout has no effect.
        /// </summary>
        private void OnLayoutPressed(object sender, EventArgs e)
        {
        }

        #endregion

        #region Methods

        /// <summary>The retry get actual inventory</summary>
        public void RetryGetActualInventory()
        {
            // Calls the view model directly. Unlike the tap handlers, it has no busy check and
            // does not reset HandledScanResult.
            ViewModel.RetryGetActualInventory();
        }

        #endregion

        private void BinLabelTapped(object sender, EventArgs e)
        {
            // Same busy guard as the other taps: a tap on the bin label is dropped while an
            // operation is running.
            if (ViewModel.IsBusy)
            {
                return;
            }

            ViewModel.HandledScanResult = false;
            // Once the flag is reset, control passes to the view model's action for the current
            // bin.
            ViewModel.MenuPressedGoToActualBin();
        }

        private void PersonLabelTapped(object sender, EventArgs e)
        {
            if (ViewModel.IsBusy)
            {
                return;
            }

            ViewModel.HandledScanResult = false;
            // The person label follows the same guard-and-reset pattern, then calls the
            // quality-handler menu action.
            ViewModel.MenuPressedShowQualityHandler();
        }

        private void CancelInventoryTapped(object sender, EventArgs e)
        {
            // The cancel-inventory tap is ignored while the view model is busy, just like every
            // other menu tap.
            if (ViewModel.IsBusy)
            {
                return;
            }

            ViewModel.HandledScanResult = false;
            // Clears HandledScanResult before it hands the cancellation to the view model.
            ViewModel.MenuPressedCancelInventory();
        }
    }
}
