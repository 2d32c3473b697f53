/*
 * Sets up a view model from a bin name, optional item selections, a title and optional transfer
 * settings, then starts loading its data and passes barcode scans on to it. The simplest
 * constructor assigns the bin and selections and starts the load; the other constructors chain to
 * it and then set the title or extra view model values. Every step reports exceptions to the error
 * handler from the container instead of rethrowing them.
 */
using Autofac;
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
using Barcode = Obbezo.WM.Models.Infrastructure.Barcode;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WavePutAwayItemsList : ViewPage<WavePutAwayItemsListVM>, IScanHandler
    {

        #region Constructor

        public WavePutAwayItemsList(string binName, List<BinItemSelection> BinItemSelections = null)
        {
            try
            {
                InitializeComponent();

                ViewModel.BinName = binName;
                ViewModel.BinItemSelections = BinItemSelections;

                // The chained constructors set the title, EnquiryMode, DestinationBinName and
                // TransferModel only after this call returns, so any part of the load that runs
                // before its first await sees those values unset.
                LoadData();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        public WavePutAwayItemsList(string binName, string title) : this(binName)
        {
            try
            {
                // For example, title "Put Away" with bin "A1" gives "Put Away (A1)".
                Title = title + " (" + binName + ")";
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        public WavePutAwayItemsList(string binName, List<BinItemSelection> BinItemSelections, string title) : this(binName, BinItemSelections)
        {
            try
            {
                Title = title + " (" + binName + ")";
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        /// <summary>
        /// This chains through the title overload, which passes no selections, so BinItemSelections
        /// stays null on this path.
        /// </summary>
        public WavePutAwayItemsList(string binName, string title, StockListReason StockListReason = default(StockListReason), string DestinationBinName = null, TransferModel transferModel = null) : this(binName, title)
        {
            try
            {
                ViewModel.EnquiryMode = StockListReason;
                ViewModel.DestinationBinName = DestinationBinName;
                ViewModel.TransferModel = transferModel;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        #endregion


        #region Methods

        /// <summary>
        /// Because this is async void, no caller can await it or see its errors, so failures from
        /// the load are caught and reported here.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        /// <summary>
        /// Errors are reported and not rethrown, so the returned task completes normally even when
        /// the scan fails.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        #endregion
    }
}
