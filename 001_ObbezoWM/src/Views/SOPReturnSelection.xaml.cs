/*
 * Hosts the return-selection screen: the constructor builds the XAML layout and starts the view
 * model's data load, and incoming barcode scans are forwarded to that same view model. Failures in
 * construction, loading or scanning are passed to the error handler resolved from the Autofac
 * container rather than propagating.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPReturnSelection : ViewPage<SOPReturnSelectionVM>, IHasColor, IScanHandler
    {
        public SOPReturnSelection()
        {
            try
            {
                InitializeComponent();
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public Color Color => Color.Purple;

        /// <summary>
        /// Being async void, this returns at its first await, so the constructor can finish before
        /// loading does, and only this catch sees load errors.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await this.ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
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
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
