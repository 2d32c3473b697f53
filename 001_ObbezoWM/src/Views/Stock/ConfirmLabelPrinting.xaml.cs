/*
 * Sets up a label-printing confirmation page on top of its view model. The constructors pass the
 * label requests, an optional pre-print callback and a completion callback to the view model. Each
 * time the page appears, it loads the view model's data. Errors in construction and in the
 * lifecycle handlers go to the container's error handler instead of propagating.
 */
using ModelsStock = Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.ViewModels.Stock;
using Autofac;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models.Objects.Stock.Requests;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmLabelPrinting
    {
        public ConfirmLabelPrinting(List<PrintLabelRequest> labelRequests, Action onComplete = null, Func<List<PrintLabelRequest>, Task> beforePrint = null)
        {
            try
            {
                InitializeComponent();

                ViewModel.BeforePrint = beforePrint;
                ViewModel.LabelRequests = labelRequests;
                // The handler ignores sender and args, and a null onComplete makes completion do
                // nothing.
                ViewModel.OnCompletion += (sender, e) => { onComplete?.Invoke(); };
            }
            catch (Exception ex)
            {
                // If InitializeComponent throws, the view model assignments above are skipped.
                Models.AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Wraps the single request in a one-element list so both constructors share one setup
        /// path.
        /// </summary>
        public ConfirmLabelPrinting(PrintLabelRequest labelRequest, Action onComplete = null, Func<List<PrintLabelRequest>, Task> beforePrint = null)
            : this(new List<PrintLabelRequest> { labelRequest }, onComplete, beforePrint)
        {
        }

        protected override async void OnAppearing()
        {
            try
            {
                // base.OnAppearing runs only after LoadData completes, and is skipped if LoadData
                // throws.
                await ViewModel.LoadData(true);
                base.OnAppearing();

            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(ex);
            }
        }
    }
}
