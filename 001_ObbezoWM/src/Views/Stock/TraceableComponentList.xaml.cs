/*
 * A tabbed page that scales each traceable back-flush item's requested stock quantity by a
 * multiplier, then hands the items and a success callback to a view model resolved from the
 * Autofac container and starts its data load. Barcode scans arriving through IScanHandler are
 * forwarded to the same view model, and exceptions caught here go to the container's error handler
 * instead of propagating.
 */
using System;
using System.Threading.Tasks;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.Views.Stock 
{
    public partial class TraceableComponentList : TabbedPage, IScanHandler
    {     
        public TraceableComponentListVM ViewModel;
        public TraceableComponentList(IEnumerable<BackFlushTraceableItem> ComponentTraceableItems, decimal QuantityMultiplier, Func<List<BackFlushTraceableItem>, Task<bool>> SuccessHandler) 
        {
            try 
            {
                InitializeComponent();
                foreach (var i in ComponentTraceableItems) 
                {
                    // Computed from the original quantity, so an original of 2 with multiplier 3
                    // gives 6; a null original throws and is caught below.
                    i.StockUnitQuantityRequested = i.OriginalStockUnitQuantityRequested.Value * QuantityMultiplier;
                }
                BindingContext = ViewModel = AppContainer.Container.Resolve<TraceableComponentListVM.Factory>()();
                // Copied after scaling, so the view model receives the multiplied quantities.
                ViewModel.ComponentTraceableItems = new ObservableCollection<BackFlushTraceableItem>(ComponentTraceableItems);
                ViewModel.SuccessHandler = SuccessHandler;
                // Runs as fire-and-forget, since a constructor cannot await.
                LoadData();
            }
            catch (Exception ex) 
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private async void LoadData() 
        {
            try 
            {
                await ViewModel.LoadData(true);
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
