/*
 * Shows a tabbed page whose view model is built by a factory taken from the Autofac container,
 * given an optional internal issue request, and used as the binding context. Barcode scans are
 * passed on to the view model. Exceptions from construction or scan handling go to the container's
 * error handler instead of propagating.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Issue;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.IssueReturn {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImmediateIssue : TabbedPage, IScanHandler {
        ImmediateIssueVM ViewModel;

        /// <summary>
        /// Chains to the main constructor with null, so the view model factory gets no internal
        /// issue request.
        /// </summary>
        public ImmediateIssue() : this(null) { }

        public ImmediateIssue(Models.Objects.Issue.Requests.InternalIssue oInternalIssue) {
            try {
                this.InitializeComponent();

                this.ViewModel = AppContainer.Container.Resolve
                    <ImmediateIssueVM.Factory>()(oInternalIssue);
                this.BindingContext = this.ViewModel;

            }
            catch (Exception ex) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode) {
            try {
                await this.ViewModel.HandleScan(barcode);
            } catch (Exception ex) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
