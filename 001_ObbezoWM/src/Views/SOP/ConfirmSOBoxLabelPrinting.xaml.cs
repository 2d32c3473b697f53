/*
 * Page for confirming box label printing. The constructor passes the label request, the
 * auto-generate flag and the print callbacks into the view model. It forwards the view model's
 * completion event to the caller's callback and turns on order details when the request carries a
 * document number. The appearing and disappearing overrides only call the base page.
 */
#pragma warning disable CS0108 // remove warning on 'xxx' hides inherited member. Use the new keyword if hiding was intentional
#pragma warning disable CS0114 // suppress warning due to hiding in intermediate classes
#pragma warning disable CS0252 // Possible unintended reference comparison: to get a warning when comparing with null, cast the left side to a type that has its own == operator
#pragma warning disable CS0472 // Possible unintended reference comparison: to get a warning when comparing with null, cast the left side to a type that has its own == operator
#pragma warning disable CS0612 // identifier is obsolete
#pragma warning disable CS0618 // identifier is obsolete
#pragma warning disable CS0649 // Field 'x' is never assigned to, and will always have its default value
#pragma warning disable CS1591 // Supress warnings for undocumented code
#pragma warning disable CS1998 // These methods look like they need to be async.
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP {
    public partial class ConfirmSOBoxLabelPrinting : global::Obbezo.WM.Controls.ViewPage<Obbezo.WM.ViewModels.SOP.ConfirmSOBoxLabelPrintingVM> {
        
        /// <summary>
        /// labelRequest must not be null, because its DocumentNo is read below. beforePrint is
        /// optional and is stored as null when omitted.
        /// </summary>
        public ConfirmSOBoxLabelPrinting(Obbezo.WM.Models.Objects.Stock.Requests.PrintLabelRequest labelRequest, bool IsAutoGenerate, System.Func<Obbezo.WM.Models.Objects.Stock.Requests.PrintLabelRequest, System.Threading.Tasks.Task> OnPrintCommand, global::System.Action onComplete, global::System.Func<Obbezo.WM.Models.Objects.Stock.Requests.PrintLabelRequest, global::System.Threading.Tasks.Task> beforePrint = null) {
            this.InitializeComponent();
            this.ViewModel.LabelRequest = labelRequest;
            this.ViewModel.IsAutoGenerate = IsAutoGenerate;
            this.ViewModel.BeforePrint = beforePrint;
            this.ViewModel.OnPrintCommand = OnPrintCommand;
            // The handler runs the caller's onComplete only if one was given. The null-conditional
            // call means a null callback does nothing.
            this.ViewModel.OnCompletion += (sender, e) =>
            {
                onComplete?.Invoke();
            };
            // This line only ever sets the flag to true. A null or empty DocumentNo leaves
            // IsShowOrderDetails at the view model's own value.
            if (!string.IsNullOrEmpty(labelRequest.DocumentNo))
            {
                this.ViewModel.IsShowOrderDetails = true;
            }
        }
        
        /// <summary>
        /// Adds nothing beyond the base page's appearing behaviour.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
