/*
 * Page that hands a pick-list item and a works-order allocation line to its view model, binds the
 * serials view to that view model's serial selection, and forwards barcode scans to it; errors
 * from construction or scanning go to the container-resolved error handler.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using System;
using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.WorksOrders;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WorksOrders
{
    public partial class IssueItem : ViewPage<IssueItemVM>, IScanHandler
    {
        public IssueItem(PickListItem oPickListItem, WorksOrderAllocationLine oWorksOrderAllocationLine)
        {
            try
            {
                InitializeComponent();
                
                ViewModel.Setup(oPickListItem, oWorksOrderAllocationLine);

                // The serials view is bound only after Setup has been given the item and the
                // allocation line.
                SerialsView.BindingContext = ViewModel.SelectSerialsVM;
            }
            catch (Exception ex)
            {
                // The exception is reported, not rethrown, so the page can still be created with
                // setup left partly done.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Awaiting here means faults from the view model's scan task are caught below.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
