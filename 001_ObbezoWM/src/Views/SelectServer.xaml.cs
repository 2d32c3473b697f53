/*
 * Code-behind for a page that forwards scanned barcodes to its view model and sends any failure,
 * including one during construction, to the container's error handler instead of letting it
 * escape.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;
using System;

namespace Obbezo.WM.Views
{
    public partial class SelectServer : Controls.ViewPage<SelectServerVM>, IScanHandler
    {
        public SelectServer()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Swallowing here lets the constructor return even if component setup fails.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                try
                {
                    await ViewModel.HandleScan(barcode);
                }
                catch (Exception ex)
                {
                    // Only the original message text is carried into the new exception, after a
                    // login-specific line and a blank line.
                    throw new Exception("Failed to determine login info from QR/barcode." + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }
            catch (Exception ex)
            {
                // The outer catch receives the rewrapped exception, so this method does not
                // rethrow view-model failures to its caller.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
