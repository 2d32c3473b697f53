/*
 * Runs a fixed two-step barcode scan test that shows which barcode to scan next and marks each
 * result as Passed or Failed. LoadDataInternal builds the test list once and sets the first
 * prompt. HandleScan then records each scan against the item at CurrentSequence, moves the index
 * forward and updates the prompt. The index stops at the last item, so later scans overwrite the
 * last test's result. Errors in both methods go to the container's IErrorHandler and are not
 * rethrown.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class BarcodeScanTestsVM : WHListVM<BarcodeScanTest>, IScanHandler
    {
        public List<BarcodeScanTest> _BarcodeScanTests;
        /// <summary>
        /// Zero-based index of the test waiting for a scan; it only increases and stops at the last
        /// index.
        /// </summary>
        int CurrentSequence = 0;

        public override string LoadingMessage { get { return "Loading Barcode Scan Tests"; } }

        string currentPromptText = "";
        public string CurrentPromptText { get => currentPromptText; set => SetProperty(ref currentPromptText, value); }

        public BarcodeScanTestsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        protected override async Task<IEnumerable<BarcodeScanTest>> LoadDataInternal()
        {
            try
            {
                // The null check builds the list and first prompt only once, so later loads return
                // the same objects with their recorded results.
                if (_BarcodeScanTests == null)
                {
                    _BarcodeScanTests = new List<BarcodeScanTest>();

                    BarcodeScanTest test = new BarcodeScanTest();
                    // Sequence is one-based and taken from the current count, so the first test
                    // gets 1 and the second gets 2.
                    test.Sequence = _BarcodeScanTests.Count + 1;
                    test.BarcodeValue = "00000123456";
                    // The expected value is the printed value itself, so a test passes only when
                    // the scanner returns exactly that text.
                    test.ExpectedValue = test.BarcodeValue;
                    _BarcodeScanTests.Add(test);

                    test = new BarcodeScanTest();
                    test.Sequence = _BarcodeScanTests.Count + 1;
                    test.BarcodeValue = "(00)350303411511734290";
                    test.ExpectedValue = test.BarcodeValue;
                    _BarcodeScanTests.Add(test);

                    // CurrentSequence is still 0 here, so the prompt names the first test.
                    CurrentPromptText = "Please scan barcode " + _BarcodeScanTests[CurrentSequence].BarcodeValue;

                }

                return _BarcodeScanTests;
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

            // Reached only after an exception, so the caller gets null.
            return null;
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                ListItems[CurrentSequence].ScannedValue = barcode.Value;
                // Uses exact, case-sensitive string equality, so any extra or missing character
                // counts as a failure.
                if (barcode.Value == ListItems[CurrentSequence].ExpectedValue)
                    ListItems[CurrentSequence].ScanStatus = "Passed";
                else
                {
                    ListItems[CurrentSequence].ScanStatus = "Failed";
                    ListItems[CurrentSequence].IsFailed = true;
                }

                // With two tests, the first scan moves the index from 0 to 1; after the second, 1
                // < 1 is false, so the index and prompt stay on the last barcode.
                if (CurrentSequence < ListItems.Count - 1)
                {
                    CurrentSequence += 1;
                    CurrentPromptText = "Please scan barcode " + _BarcodeScanTests[CurrentSequence].BarcodeValue;
                }                
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Selecting a row does nothing on this screen.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command((item) => { return; });
    }
}
