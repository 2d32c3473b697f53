/*
 * Lists barcode records from the local repository, narrowed to the ones that match the last scan.
 * HandleScan stores the scan in _Barcode and then executes RefreshCommand. LoadDataInternal reads
 * _Barcode to pick its query, and passes no filter until a scan has arrived. Selecting an item
 * does nothing.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Classses;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class BarcodeSearchVM : WHListVM<Barcode>, IScanHandler
    {
        /// <summary>
        /// Last scan received through HandleScan; while it is null, LoadDataInternal uses the
        /// unfiltered query.
        /// </summary>
        Barcode _Barcode;

        public BarcodeSearchVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
           : base(ds, repo, errorHandler)
        {
        }

        public override string LoadingMessage
        {
            get { return "Loading"; }
        }

        protected override async Task<IEnumerable<Barcode>> LoadDataInternal()
        {
            IEnumerable<Barcode> barcodes;
            try
            {
                // Matching is case-insensitive against either Value or DisplayName, so a scan of
                // ABC123 finds a record whose Value is abc123.
                if(_Barcode != null)
                  barcodes = await LocalRepo.QueryList<Barcode>(c => c.Value.ToLower() == _Barcode.FullScannedBarcode.ToLower() || c.DisplayName.ToLower() == _Barcode.FullScannedBarcode.ToLower(), false);
                else barcodes = await LocalRepo.QueryList<Barcode>(null, false);
                return barcodes;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                // On failure the error is reported and null is returned instead of a list.
                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                _Barcode = barcode;
                RefreshCommand.Execute(null);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }

        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command((item) =>
                {
                    //Do Nothing
                });
            }
        }
    }
}
