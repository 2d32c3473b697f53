/*
 * Code-behind for a page that shows stock attributes through its view model. Both argument-taking
 * constructors chain to the parameterless one, so the XAML is built before the view model's
 * attribute holder and mode are set and an asynchronous load is started. The receiving overload
 * also passes a callback to the view model and keeps the parent receiving view model, which gets
 * the attribute holder back when the page disappears. Exceptions at each step go to the
 * container's error handler rather than propagating.
 */
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.POP;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAttributeList : ViewPage<StockAttributeListVM>
    {
        /// <summary>
        /// Stays null unless the four-argument constructor ran, so only that path writes attributes
        /// back in OnDisappearing.
        /// </summary>
        ReceivePOVM ParentReceivePOVM;
        public StockAttributeList()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception oEX)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(oEX, "", false);
            }
        }

        public StockAttributeList(IHasStockAttributes IHasStockAttributes, StockAttributeMode oStockAttributeMode): this()
        {
            try
            {
                ViewModel.HasStockAttributes = IHasStockAttributes;
                ViewModel.StockAttributeMode = oStockAttributeMode;
                LoadData();
            }
            catch (Exception oEX)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(oEX, "", false);
            }
        }

        public StockAttributeList(IHasStockAttributes IHasStockAttributes, StockAttributeMode oStockAttributeMode, ReceivePOVM ReceivePOVM, Action<ObservableCollection<TraceItemBatchAttribute>> onAttributesSetAction) : this()
        {
            try
            {
                ViewModel.HasStockAttributes = IHasStockAttributes;
                ViewModel.StockAttributeMode = oStockAttributeMode;
                ViewModel.OnAttributesSetAction = onAttributesSetAction;
                ParentReceivePOVM = ReceivePOVM;
                LoadData();
            }
            catch (Exception oEX)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(oEX, "", false);
            }
        }

        /// <summary>
        /// Being async void, this returns to the constructor at the first await, so the page can
        /// finish constructing before loading completes; the catch here is needed because a later
        /// failure would not reach the constructor's try block.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception oEX)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(oEX, "", false);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                if (ParentReceivePOVM != null)
                {
                    // Passes the view model's current attribute holder to the receiving view model
                    // before the base disappearing handler runs.
                    ParentReceivePOVM._HasStockAttributes = ViewModel.HasStockAttributes;
                }
                base.OnDisappearing();
            }
            catch (Exception oEX)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(oEX, "", false);
            }
        }
    }
}
