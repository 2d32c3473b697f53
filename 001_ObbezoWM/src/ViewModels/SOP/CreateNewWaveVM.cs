/*
 * Creates a picking wave through the data service, starting either from a command with no barcode
 * or from a scanned barcode of certain types. Both paths go through AutoGenerate, which asks the
 * service for the wave, shows a success toast with the new document number, then closes this page
 * and opens the SOP selection page for that wave. Errors are caught and passed to the shared error
 * handler instead of propagating.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.SOP;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class CreateNewWaveVM : WHNavigationViewModel, IScanHandler
    {
        private SOPOrderReturn _wave;

        private SOPOrderReturn Wave
        {
            get
            {
                return _wave;
            }
            set
            {
                if (Equals(_wave, value)) return;

                _wave = value;
                OnPropertyChanged("Wave");
            }
        }

        public ICommand AutoGenerateCommand
        {
            get
            {
                // A new Command is built on every read of the property, and it calls AutoGenerate
                // with no barcode, so the default argument is passed to the service.
                return new Command(async () =>
                {
                    await AutoGenerate();
                });
            }
        }

        private async Task AutoGenerate(string barcodeValue = "")
        { 
            try
            {
                var w = await DataService.CreateObbezoWABWave(barcodeValue);
                MessagingService.Current.SendMessage("DisplayToast", 
                    new ToastRequest(ToastRequest.ToastType.Success, "Success", "Wave " + w.DocumentNo + " created", 3));
                             
                // Popping first and then queueing the push on the main thread means the selection
                // page takes this page's place in the stack.
                await PopAsync();
                Device.BeginInvokeOnMainThread(async () => await PushAsync(new WavePickSOPSelection(w)));
        }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception, "");
            }
        }

        public CreateNewWaveVM(IWABDataService ds,
            IAsyncLocalRepository repo,
            IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {

        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Only the listed barcode types start a wave; any other type falls through the
                // switch and does nothing.
                switch(barcode.Type)
                {
                    case BarcodeType.Unknown:
                    case BarcodeType.Barcode:
                    case BarcodeType.ModernLocation:
                    case BarcodeType.StockItem:
                    case BarcodeType.User:
                    
                        await LoadAction(async () =>
                        {
                            await AutoGenerate(barcode.Value);
                        }, "Creating wave");

                 break;

                }
            }
            catch(Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
        }
    }
}
