/*
 * Hosts a page whose view model is built by an Autofac-resolved factory from the selection
 * callback, function type and two flags. The page uses that view model as its binding context and
 * hands each scanned barcode to it. Exceptions from construction or scanning go to the resolved
 * error handler and are not rethrown.
 */
using Autofac;
using Obbezo.WM.DataTemplates;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Obbezo.WM.Models.Stock.StockQuantityRecord;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BinAndStockSelection : ContentPage, Classses.IScanHandler
    {
        public BinAndStockSelectionVM ViewModel;


        /// <summary>
        /// The default FunctionType sets both the SinglePick and BinTransfer flags through a
        /// bitwise OR.
        /// </summary>
        public BinAndStockSelection(Action<List<BinItemSelection>> OnSelectStock, bool IsSuppressConfirmMessage = false, Barcode Barcode = null, bool AutoInvokeSelectStockAction = false, FunctionTypes FunctionType = (FunctionTypes.SinglePick | FunctionTypes.BinTransfer)) {
            try
            {
                InitializeComponent();

                // One instance serves as both the binding context and the target of HandleScan, so
                // scans and bindings act on the same state.
                this.BindingContext = ViewModel = AppContainer.Container.Resolve<BinAndStockSelectionVM.Factory>().Invoke(OnSelectStock, FunctionType, IsSuppressConfirmMessage, AutoInvokeSelectStockAction);    
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, quietly: false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, quietly: false);
            }
        }

    }
}
