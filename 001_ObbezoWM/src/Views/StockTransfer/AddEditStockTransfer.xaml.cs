/*
 * Builds a tabbed page for adding or editing a stock transfer: the constructor resolves a view
 * model through its container factory, sets the target warehouse name, and binds the info tab and,
 * unless the view model hides new lines, the items tab. Setup exceptions go to the resolved error
 * handler instead of propagating.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.ViewModels.StockTransfer;
using System.Threading.Tasks;
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.Views.StockTransfer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditStockTransfer : TabbedPage, IScanHandler
    {
        AddEditStockTransferVM ViewModel;
        public AddEditStockTransfer (string TargetWarehouseName)
        {
            try
            {
                InitializeComponent ();
                // The same instance serves as page context and field, so both tabs bind to its
                // sub-models.
                this.BindingContext = ViewModel = AppContainer.Container.Resolve<AddEditStockTransferVM.Factory>()();
                ViewModel.InfoVM.TargetWarehouseName = TargetWarehouseName;
                this.InfoPage.BindingContext = ViewModel.InfoVM;
                if (ViewModel.HideAddNewLinesToNewObbezoStockTransfer == true)
                {
                    // Removing the child drops the items tab entirely, so it never receives a
                    // binding context.
                    this.Children.Remove(ItemsPage);
                }
                else
                {
                    this.ItemsPage.BindingContext = ViewModel.ItemsVM;
                }
            }
            catch (Exception e)
            {
                // Construction still completes after a failure, possibly leaving tabs unbound.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            
        }
    }
}
