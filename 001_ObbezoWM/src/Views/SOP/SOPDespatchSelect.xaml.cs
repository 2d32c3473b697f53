/*
 * Code-behind for a MAUI page that passes an order return and a selection mode to a
 * container-resolved view model, starts its data load and forwards barcode scans to it, sending
 * each caught exception to the resolved error handler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.SOP;

namespace Obbezo.WM.Views.SOP
{
    public partial class SOPDespatchSelect : ContentPage, IScanHandler
    {
        private SOPDespatchSelectVM ViewModel;

        public SOPDespatchSelect(SOPOrderReturn SOPOrderReturn, Enums.SOPSelectionMode sopSelectionMode)
        {
            try
            {
                InitializeComponent();
                // One view model instance serves as both the binding context and the field used by
                // loading and scan handling.
                BindingContext = ViewModel = MauiProgram.Resolve<SOPDespatchSelectVM.Factory>().Invoke();
                ViewModel.SOPOrderReturn = SOPOrderReturn;
                ViewModel.SOPSelectionMode = sopSelectionMode;
                // Runs after both properties are set so the load can see them; it is not awaited,
                // so the constructor returns before loading finishes.
                LoadData();
            }
            catch (Exception ex)
            {
                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Exceptions are caught here because an async void method cannot pass them back to a
        /// caller.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Errors go to the error handler rather than being rethrown, so the awaiting caller's task
        /// completes normally.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
