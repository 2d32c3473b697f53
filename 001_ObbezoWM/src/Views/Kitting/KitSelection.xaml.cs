/*
 * Xamarin.Forms page code that hands its work to its view model. The constructor sets the
 * disassemble mode and row height, then starts loading. Barcode scans and disposal are passed on
 * to the same view model. Every entry point catches exceptions and passes them to an IErrorHandler
 * resolved from the Autofac container.
 */
using System;
using System.ComponentModel;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Views.Kitting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KitSelection : IScanHandler, IDisposable
    {
        #region Public Construcotrs

        public KitSelection(bool IsDisassembleMode)
        {
            try
            {
                InitializeComponent();
                // Set before LoadData is called, so the mode is in place when loading starts.
                ViewModel.IsDisassembleMode = IsDisassembleMode;
                if (IsDisassembleMode)
                {
                    // Rows are 85 high in disassemble mode and 60 otherwise.
                    listView.RowHeight = 85;
                }
                else
                    listView.RowHeight = 60;
                LoadData();

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion
        #region Public Methods
        public void Dispose()
        {
            try
            {
                ViewModel.Dispose();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        /// <summary>
        /// This is async void, so the constructor does not wait for loading to finish. Any failure
        /// has to be caught here because nothing can await it.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion
        #region Barcode

        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                // A failing scan is reported here, and the returned task still completes normally
                // for the caller.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion
    }
}
