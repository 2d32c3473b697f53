/*
 * Lets the user scan a bin to start a stock transfer. Scans arrive through HandleScan: a location
 * barcode opens a TransferStockGrouped page, and item, traceable, license and batch barcodes get
 * an error alert instead. That new page receives the transfer reason, the destination bin name and
 * the transfer model held by this page. The constructors set the reason and then show or remove
 * the warehouse message label to match it.
 */
using Autofac;
using Acr.UserDialogs;
using FormsToolkit;
using Obbezo.WM.Models;
using Obbezo.WM.Controls;
using Obbezo.WM.Classses;
using System.Linq;
using System;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects;
using System.Threading.Tasks;
using Obbezo.WM.Behaviors;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferStockBinSelection : ContentPage, Classses.IScanHandler
    {
        string _DestinationBinName;
        Models.Objects.TransferModel _transferModel;
        /// <summary>
        /// The setter raises a change notification only when the value differs from the stored one.
        /// </summary>
        public StockListReason _stockListReason
        {
            get => _stockListReason1;
            set
            {
                if (_stockListReason1 == value)
                    return;


                _stockListReason1 = value;
                OnPropertyChanged(nameof(_stockListReason));
            }
        }
        /// <summary>
        /// Defaults to InventoryMove, so a constructor that passes InventoryMove raises no change
        /// notification.
        /// </summary>
        StockListReason _stockListReason1 = StockListReason.InventoryMove;
        /// <summary>
        /// Reads the current login's warehouse name each time it is read, so it follows any change
        /// of login.
        /// </summary>
        public string CurrentWarehouseMessage =>  "You are currently in the " + Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseName + " warehouse.";
        public Models.Objects.TransferModel TransferModel
        {
            get => _transferModel;
            set
            {
                if (Equals(_transferModel, value))
                    return;


                _transferModel = value;
                OnPropertyChanged();
            }
        }

        public TransferStockBinSelection(StockListReason StockListReason)
        {
            // Must run before AddOrRemoveWarehouseLabel, which looks up elements named in the
            // XAML.
            InitializeComponent();
            _stockListReason = StockListReason;
            AddOrRemoveWarehouseLabel(StockListReason);
        }
        public TransferStockBinSelection(string DestinationBinName, Models.Objects.TransferModel transferModel, StockListReason StockListReason) : this(StockListReason)
        {
            this._DestinationBinName = DestinationBinName;
            this._transferModel = transferModel;
            _stockListReason = StockListReason;
            AddOrRemoveWarehouseLabel(StockListReason);
        }
        void AddOrRemoveWarehouseLabel(StockListReason StockListReason)
        {
            var currentWarehouseMessageLabel = (Label)this.FindByName("currentWarehouseMsg");
            var layout = (StackLayout)this.FindByName("stackLayout");
            // For a cross-warehouse transfer the label shows the current warehouse and the page
            // title changes; for any other reason the label is removed from the layout.
            if (StockListReason == StockListReason.CrossWarehouseTransfer)
            {
                currentWarehouseMessageLabel.Text = this.CurrentWarehouseMessage;
                this.Title = "Warehouse Transfer";


            }
            else
            {


                // Matches the child by its Id, which is unique, so at most one child is removed.
                var item = layout.Children
                   .Where(x => x.Id == currentWarehouseMessageLabel.Id)
                   .FirstOrDefault();
                for (var i = 0; i < layout.Children.Count; i++)
                {
                    if (layout.Children[i] == item)
                    {
                        layout.Children.RemoveAt(i);
                    }
                }
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Only Location starts a transfer; any type not listed here is ignored without an
                // alert.
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                        await DisplayAlert("Error", "Barcode " + barcode.Value + " is not a bin.", "OK");
                        break;
                    case BarcodeType.TraceableItem:
                        await DisplayAlert("Error", "Barcode " + barcode.Value + " is not a bin.", "OK");
                        break;
                    case BarcodeType.License:
                        await DisplayAlert("Error", "Barcode " + barcode.Value + " is not a bin.", "OK");
                        break;
                    case BarcodeType.Batch:
                        await DisplayAlert("Error", "Barcode " + barcode.Value + " is not a bin.", "OK");
                        break;
                    case BarcodeType.Location:
                        // The destination bin name and transfer model are null when the page was
                        // built with the single-argument constructor.
                        var sil = new TransferStockGrouped(barcode.DisplayName, "Transfer Stock", this._stockListReason,_DestinationBinName,_transferModel);
                        await Navigation.PushAsync(sil);
                        break;
                    default:
                        return;
                }
            }
            catch (System.Exception Ex)
            {
                // Any failure in showing the alert or pushing the page ends up here and is passed
                // to the IErrorHandler resolved from the container.
                AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(Ex, "", false);
            }

        }
        protected void RequestAlert(string title, string message, string cancelText, string sound)
        {
            var messager = MessagingService.Current;
            // Posts a "DisplayAlert" message with the given title, message and cancel text.
            messager.SendMessage<MessagingServiceAlert>("DisplayAlert", new MessagingServiceAlert
            {
                Title = title,
                Message = message,
                Cancel = cancelText,
            });
            // Plays the error sound right after the message is posted.
            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Error);
        }
    }
}
