/*
 * Code-behind for a page that captures a signature for a stock transfer on a signature pad. The
 * constructor hands the submit callback and the transfer model to the view model. Each time the
 * pad's layout changes, the view model refills the pad, and afterwards each stroke or clear stores
 * the pad's JSON in ViewModel.Signature. Exceptions are passed to the IErrorHandler resolved from
 * the container and are not rethrown.
 */
using Autofac;
using FormsToolkit;
using Rg.Plugins.Popup.Pages;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.ViewModels.Infrastructure;
using SignaturePad.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePage : ViewPage<SignaturePageVM>
    {
        public SignaturePage(Action OnSubmitSignatureAction, StockTransferModel obbezoTransfer)
        {
            try
            {
                InitializeComponent();
                ViewModel.OnSubmitSignatureAction = OnSubmitSignatureAction;
                ViewModel.ObbezoTransfer = obbezoTransfer;

                // The handlers are detached while PopulateSignature runs on the pad, so stroke and
                // clear events during the refill do not write to Signature. Removing them before
                // adding them back keeps one subscription each, even when the layout changes many
                // times.
                sigPad.LayoutChanged += (sender, e) =>
                {
                    sigPad.StrokeCompleted -= SigPad_StrokeCompleted;
                    sigPad.Cleared -= SigPad_Cleared;
                    ViewModel.PopulateSignature(sigPad);
                    sigPad.StrokeCompleted += SigPad_StrokeCompleted;
                    sigPad.Cleared += SigPad_Cleared;
                };
            }
            catch (Exception e)
            {
                // If InitializeComponent or setup fails, the error is reported and the page is
                // still returned, possibly without its pad handlers.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        private void SigPad_Cleared(object sender, EventArgs e)
        {
            try
            {
                // After a clear, Signature holds the JSON of the empty pad, not null.
                ViewModel.Signature = sigPad.GetJson();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private void SigPad_StrokeCompleted(object sender, EventArgs e)
        {
            try
            {
                ViewModel.Signature = sigPad.GetJson();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
