/*
 * Code-behind that builds its own view model from the stock item ID through an Autofac factory,
 * binds it, starts loading and forwards scans. Each failure goes to the error handler.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Kitting;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Kitting
{
    /// <summary>
    /// Takes one kit stock item apart: scan its bin (and serials), check the component quantities,
    /// then disassemble to a bin chosen for the components.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisassembleStockItem : ContentPage, IScanHandler
    {
        /// <summary>
        /// Resolved in the constructor, because this page derives directly from ContentPage.
        /// </summary>
        private DisassembleStockItemVM ViewModel;

        public DisassembleStockItem(long stockItemID)
        {
            try
            {
                InitializeComponent();
                // If resolution throws, ViewModel stays null and loading never starts; a later
                // scan then fails inside HandleScan's catch.
                ViewModel = AppContainer.Container.Resolve<DisassembleStockItemVM.Factory>()(stockItemID);
                BindingContext = ViewModel;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// This is async void so the constructor need not await it; failures are handled here.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Scan failures are handed to the error handler and are not returned to the scanner's
        /// caller.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
