/*
 * Page that shows the bin item selections it is given for inspection and passes barcode scans to
 * its view model; on its first appearance only, it asks the view model to auto-confirm, and any
 * exception is sent to the container's error handler instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;

using Autofac;
using Obbezo.WM.ViewModels.Stock;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectItem : Controls.ViewPage<InspectItemVM>, IScanHandler
    {
        /// <summary>
        /// Stays true until the first OnAppearing, so returning to this page does not trigger
        /// auto-confirm again.
        /// </summary>
        private bool firstLoad = true;

        public InspectItem(List<BinItemSelection> BinItemSelections)
        {
            try
            {
                InitializeComponent();
                ViewModel.Setup(BinItemSelections);
                // The serials view is bound to its own sub-view-model rather than the page's view
                // model.
                SerialsView.BindingContext = ViewModel.SelectSerialsVM;
            }
            catch (Exception ex)
            {
                // Construction errors are reported here rather than thrown, so the page object is
                // still created.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (firstLoad)
                {
                    // Cleared before the call, so even if auto-confirm throws it is not retried on
                    // the next appearance.
                    firstLoad = false;
                    ViewModel?.TriggerAutoConfirm();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // A failed scan is reported to the error handler, so the task returned to the
                // caller does not fault.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
