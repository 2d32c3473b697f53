/*
 * Lets the user choose default label, packing list, despatch note and courier label printers from
 * the view model's printer list, either with four pickers or by scanning a printer-name barcode.
 * The constructor resolves the view model from the container and starts an asynchronous load. Once
 * the load finishes, each picker is set to its current default, and only then is its change
 * handler attached. Each handler copies the chosen name into the view model's DefaultPrinters.
 * Scans go first to a focused picker, then to the first picker with no selection, then round-robin
 * through ScanIndex.
 */
using System;
using System.Linq;

using Obbezo.WM.ViewModels.Infrastructure;
using Autofac;
using System.Threading.Tasks;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Views
{
    public partial class SetDefaultPrinters : ContentPage, Classses.IScanHandler
    {
        /// <summary>
        /// Built by the container factory in the constructor; supplies ListOfPrinters and
        /// DefaultPrinters to both the pickers and the scan logic.
        /// </summary>
        SetDefaultPrintersVM ViewModel;
        /// <summary>
        /// Chooses which picker the round-robin scan stage fills: 0 label, 1 packing list, 2
        /// despatch note, 3 courier label. Any other value makes that stage do nothing.
        /// </summary>
        public int ScanIndex;

		public SetDefaultPrinters ()
		{
			InitializeComponent();
            ViewModel = AppContainer.Container.Resolve<SetDefaultPrintersVM.Factory>()();
            // LoadData is async void, so the constructor returns before the data arrives, and the
            // pickers stay empty until the await completes.
            LoadData();
		}

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
                this.BindingContext = ViewModel;

                labelPrinterPicker.SelectedValue = ViewModel.DefaultPrinters.DefaultLabelPrinter;
                // IndexOf returns -1 when the saved default is not in the list, leaving the picker
                // unselected; HandleScan later treats that picker as an empty slot to fill.
                labelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.IndexOf(ViewModel.DefaultPrinters.DefaultLabelPrinter);
                // The handler is subscribed after the index is set, so setting the saved default
                // does not run it.
                labelPrinterPicker.SelectedIndexChanged += labelPrinterPicker_SelectedIndexChanged;

                packingListPrinterPicker.SelectedValue = ViewModel.DefaultPrinters.DefaultPackingListPrinter;
                packingListPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.IndexOf(ViewModel.DefaultPrinters.DefaultPackingListPrinter);
                packingListPrinterPicker.SelectedIndexChanged += PackingListPrinterPicker_SelectedIndexChanged;

                despatchNotePrinterPicker.SelectedValue = ViewModel.DefaultPrinters.DefaultDespatchNotePrinter;
                despatchNotePrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.IndexOf(ViewModel.DefaultPrinters.DefaultDespatchNotePrinter);
                despatchNotePrinterPicker.SelectedIndexChanged += DespatchNotePrinterPicker_SelectedIndexChanged;

                courierLabelPrinterPicker.SelectedValue = ViewModel.DefaultPrinters.DefaultCourierLabelPrinter;
                courierLabelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.IndexOf(ViewModel.DefaultPrinters.DefaultCourierLabelPrinter);
                courierLabelPrinterPicker.SelectedIndexChanged += CourierLabelPrinterPicker_SelectedIndexChanged;
            }
            catch (Exception e)
            {
                // Failures in loading or picker setup go to the error handler; any picker after
                // the failing line keeps no change handler.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        private void CourierLabelPrinterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker's position is read as a position in ListOfPrinters, so the picker items
            // must follow the same order as that list.
            ViewModel.DefaultPrinters.DefaultCourierLabelPrinter = ViewModel.ListOfPrinters[courierLabelPrinterPicker.SelectedIndex];
        }

        private void DespatchNotePrinterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            ViewModel.DefaultPrinters.DefaultDespatchNotePrinter = ViewModel.ListOfPrinters[despatchNotePrinterPicker.SelectedIndex];
        }

        private void PackingListPrinterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            ViewModel.DefaultPrinters.DefaultPackingListPrinter = ViewModel.ListOfPrinters[packingListPrinterPicker.SelectedIndex];
        }

        private void labelPrinterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            ViewModel.DefaultPrinters.DefaultLabelPrinter = ViewModel.ListOfPrinters[labelPrinterPicker.SelectedIndex];
        }

        /// <summary>
        /// Tries three stages in order and stops at the first that assigns a picker: a focused
        /// picker, then the first unselected picker, then the picker chosen by ScanIndex.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                if (labelPrinterPicker.IsFocused)
                {
                    // The empty catch makes a failed assignment fall through to the next check
                    // instead of ending the scan.
                    try
                    {
                        // Both sides are upper-cased, so the match ignores case: scanning "prn-02"
                        // against a list holding "PRN-02" at position 2 sets SelectedIndex to 2. A
                        // name with no match gives -1 and clears the selection. Unfocus then lets
                        // the next scan move past this stage.
                        labelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        labelPrinterPicker.Unfocus();
                        return;
                    }
                    catch
                    { }
                }
                if (packingListPrinterPicker.IsFocused)
                {
                    try
                    {
                        packingListPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        packingListPrinterPicker.Unfocus();
                        return;
                    }
                    catch
                    { }
                }
                if (despatchNotePrinterPicker.IsFocused)
                {
                    try
                    {
                        despatchNotePrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        despatchNotePrinterPicker.Unfocus();
                        return;
                    }
                    catch
                    { }
                }
                if (courierLabelPrinterPicker.IsFocused)
                {
                    try
                    {
                        courierLabelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        courierLabelPrinterPicker.Unfocus();
                        return;
                    }
                    catch
                    { }
                }

                // Reached only when no picker is focused; the scan fills the first picker that has
                // no selection, in the order label, packing list, despatch note, courier label. No
                // Unfocus is needed here.
                if (labelPrinterPicker.SelectedIndex == -1)
                {
                    try
                    {
                        labelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        return;
                    }
                    catch
                    { }
                }
                if (packingListPrinterPicker.SelectedIndex == -1)
                {
                    try
                    {
                        packingListPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        return;
                    }
                    catch
                    { }
                }
                if (despatchNotePrinterPicker.SelectedIndex == -1)
                {
                    try
                    {
                        despatchNotePrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        return;
                    }
                    catch
                    { }
                }
                if (courierLabelPrinterPicker.SelectedIndex == -1)
                {
                    try
                    {
                        courierLabelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        return;
                    }
                    catch
                    { }
                }

                // Reached only when every picker already has a selection. For example, with
                // ScanIndex at 1 the scan sets the packing list picker and ScanIndex becomes 2.
                if (ScanIndex == 0)
                {
                    try
                    {
                        labelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        ScanIndex = ScanIndex + 1;
                        return;
                    }
                    catch
                    { }
                }
                if (ScanIndex == 1)
                {
                    try
                    {
                        packingListPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        ScanIndex = ScanIndex + 1;
                        return;
                    }
                    catch
                    { }
                }
                if (ScanIndex == 2)
                {
                    try
                    {
                        despatchNotePrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        ScanIndex = ScanIndex + 1;
                        return;
                    }
                    catch
                    { }
                }
                if (ScanIndex == 3)
                {
                    try
                    {
                        courierLabelPrinterPicker.SelectedIndex = ViewModel.ListOfPrinters.Select(s => s.ToUpper()).ToList().IndexOf(barcode.Value.ToUpper());
                        // After the courier label picker the counter wraps to 0, so the fifth scan
                        // in this stage sets the label printer again.
                        ScanIndex = 0;
                        return;
                    }
                    catch
                    { }
                }
            }
            catch (Exception e)
            {
                // Each assignment already has its own empty catch, so a failing assignment falls
                // through to the next stage rather than ending up here.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
            
        }
    }
}
