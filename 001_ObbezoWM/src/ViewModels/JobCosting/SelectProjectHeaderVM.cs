/*
 * Shows a searchable list of project headers and returns the chosen one to the caller by writing
 * it into the shared InternalIssueHeader object, then popping the page. The list is loaded from
 * the data service. A header can be chosen by tapping it or by scanning its cost code or
 * description, or the header can be cleared with the default-by-stock-item command. The caller
 * must assign _InternalIssueHeader before any choice is made, since every choice writes to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Newtonsoft.Json;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.Models.Objects.Issue;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.JobCosting
{
    public class SelectProjectHeaderVM : WHListWithSearchVM<SiJcChd>, IScanHandler
    {
        #region Properties
        public override string LoadingMessage
        {
            get { return "Loading Project Headers"; }
        }

        /// <summary>
        /// Set by whoever opens this page and used as the only channel back; its SiJcChd ends as
        /// the chosen header, or null after the default-by-stock-item command.
        /// </summary>
        public InternalIssueHeader _InternalIssueHeader;
        #endregion

        #region Constructors
        public SelectProjectHeaderVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {

        }
        #endregion

        #region Data Fetching

        protected async override Task<IEnumerable<SiJcChd>> LoadDataInternal()
        {
            try
            {
                return await DataService.GetProjectHeaders();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // After the error is reported, the base list receives null instead of headers.
                return null;
            }

        }


        public ICommand OnDefaultByStockItemCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await OnDefaultByStockItem();
                });


            }
        }

        /// <summary>
        /// Clears the header on the shared object instead of choosing one, then goes back.
        /// </summary>
        private async Task OnDefaultByStockItem()
        {
            try
            {
                _InternalIssueHeader.SiJcChd = null;
                await PopAsync();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<SiJcChd>(async (item) =>
                {
                    try
                    {
                        _InternalIssueHeader.SiJcChd = item;
                        await PopAsync();
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }

        }

        #endregion

        #region Scanning Actions
        public async Task HandleScan(Barcode barcode)
        {
            try
            {

                switch (barcode.Type)
                {
                    case BarcodeType.JobHeader:
                    case BarcodeType.Undefined:
                        // Job header and undefined barcodes are rejected with an error alert; any
                        // other type is treated as a possible project header value.
                        RequestAlert("Invalid Selection", "Please scan a Project Header to select it.", "OK", Classses.WMSoundPlayer.Sounds.Error);
                        break;
                    default:
                        SelectProjectHeader(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {

                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }



        private void SelectProjectHeader(string value)
        {
            try
            {
                // A header matches when either its cost code or its description equals the scanned
                // text exactly; the first match wins, and no match does nothing, with no alert.
                var myitem = ListItems.FirstOrDefault(c => c.CostCode == value || c.Description == value);
                if (myitem != null)
                {

                    // Going through the command makes scan selection behave like tapping: the
                    // header is stored and the page pops.
                    ItemSelectedCommand.Execute(myitem);
                }

            }
            catch (Exception)
            {

                // Errors are rethrown to HandleScan, whose handler reports them.
                throw;
            }


        }


        #endregion
    }
}
