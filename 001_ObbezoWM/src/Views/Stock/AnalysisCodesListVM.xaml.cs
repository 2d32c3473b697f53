/*
 * Code-behind for a page bound to AnalysisCodesListVM. Each constructor builds the XAML and then
 * starts the view model's load, passing any exception to the container's IErrorHandler. The
 * parameterized constructor copies the mapping, bin selection, title, view-only flag and confirm
 * callback onto the view model before loading, so the load can use them. Barcode scans arrive
 * through IScanHandler but are ignored.
 */
using System;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisCodesList : ViewPage<AnalysisCodesListVM>, IScanHandler
    {
        public AnalysisCodesList()
        {
            try
            {
                InitializeComponent();
                // Loads without any mapping, selection or callback assigned first.
                LoadData();
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Builds the XAML itself and loads only once these values are set.
        /// </summary>
        public AnalysisCodesList(System.Collections.Generic.List<AnalysisCodeMapping> AnalysisCodeMapping, BinItemSelection BinItemSelection, string PageTitle, bool IsViewOnly, Action<BinItemSelection, System.Collections.Generic.List<AnalysisCodeMapping>> OnConfirmAction)
        {
            try
            {
                InitializeComponent();
                ViewModel.AnalysisCodeMapping = AnalysisCodeMapping;
                ViewModel.BinItemSelection = BinItemSelection;
                ViewModel.PageTitle = PageTitle;
                ViewModel.IsViewOnly = IsViewOnly;
                ViewModel.OnConfirmAction = OnConfirmAction;
                // Loads now that the mapping, selection and flags are set.
                LoadData();
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Declared async void so the constructors can start loading without awaiting it.
        /// Exceptions thrown after the first await never reach a constructor's catch, so this
        /// method catches them itself.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
        }
    }
}
