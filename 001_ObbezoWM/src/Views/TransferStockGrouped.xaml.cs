/*
 * A Xamarin.Forms page that passes initial data loading, barcode scans and shipping-container
 * requests to its TransferStockGroupedVM view model. The constructors chain, so
 * InitializeComponent, the bin name, the optional selections and LoadData always run before the
 * title, enquiry mode, destination bin and transfer model are set. Each entry point catches
 * exceptions and passes them to the IErrorHandler resolved from the Autofac container rather than
 * letting them escape. ShowShippingContainerIcon is page-level state that raises change
 * notification only when its value changes.
 */
using Autofac;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Extensions;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models.Infrastructure;
using Barcode = Obbezo.WM.Models.Infrastructure.Barcode;

namespace Obbezo.WM.Views
{
    public partial class TransferStockGrouped : ViewPage<TransferStockGroupedVM>, IScanHandler, IShippingContainer
    {
        /// <summary>
        /// Base constructor that the others chain into. BinItemSelections may be null and is stored
        /// as given.
        /// </summary>
        public TransferStockGrouped(string binName, List<BinItemSelection> BinItemSelections = null)
        {
            try
            {
                InitializeComponent();
                ViewModel.BinName = binName;
                ViewModel.BinItemSelections = BinItemSelections;
                // LoadData starts here, before the chained constructors assign EnquiryMode,
                // DestinationBinName or TransferModel, so any part of it that runs before its
                // first await sees their defaults.
                LoadData();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        /// <summary>
        /// Chains to the base constructor with no selections, so BinItemSelections stays null.
        /// </summary>
        public TransferStockGrouped(string binName, string title) : this(binName)
        {
            try
            {
                // A title of "Transfer" and bin "A01" gives "Transfer (A01)".
                this.Title = title + " (" + binName + ")";
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        public TransferStockGrouped(string binName, List<BinItemSelection> BinItemSelections, string title) : this(binName, BinItemSelections)
        {
            try
            {
                this.Title = title + " (" + binName + ")";

            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        public TransferStockGrouped(string binName, List<BinItemSelection> BinItemSelections, string title, StockListReason StockListReason) : this(binName, BinItemSelections)
        {
            try
            {
                this.Title = title + " (" + binName + ")";
                // Set only after the base constructor has already started LoadData.
                this.ViewModel.EnquiryMode = StockListReason;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        /// <summary>
        /// Builds on the title constructor, which sets the title first, then stores enquiry mode,
        /// destination and transfer model.
        /// </summary>
        public TransferStockGrouped(string binName, string title, StockListReason StockListReason = StockListReason.Normal, string DestinationBinName = null, TransferModel transferModel = null) : this(binName, title)
        {
            try
            {
                this.ViewModel.EnquiryMode = StockListReason;
                this.ViewModel.DestinationBinName = DestinationBinName;
                this.ViewModel.TransferModel = transferModel;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }

        }

        /// <summary>
        /// Because this is async void, constructors cannot await it, and this catch is the only
        /// thing that handles a failed load.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        /// <summary>
        /// The catch means the returned Task completes normally even when the view model's scan
        /// handling throws.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        bool showShippingContainerIcon = true;
        public bool ShowShippingContainerIcon 
        {
            get
            {
                return showShippingContainerIcon;
            }
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing has changed.
                if (showShippingContainerIcon == value)
                    return;
                showShippingContainerIcon = value;
                OnPropertyChanged(nameof(ShowShippingContainerIcon));
            }
        }

        public async Task HandleShippingContainer()
        {
            try
            {
                // Failures are reported through the error handler, so callers awaiting this method
                // never see an exception.
                await ViewModel.HandleShippingContainer();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }
    }
}
