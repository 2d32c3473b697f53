/*
 * Xamarin.Forms page for a bin's shipping container contents. The constructor copies the caller's
 * selections, container type, bin name, put-back flag and accept callback onto the view model,
 * then starts loading without waiting for it. Errors from both steps go to an error handler
 * resolved from the Autofac container.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using static Obbezo.WM.Models.Classes.Extensions;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingContainerContents : ViewPage<ShippingContainerContentsVM>, IScanHandler
    {
        public ShippingContainerContents(List<BinItemSelection> BinItemSelections, ShippingContainerType ShippingContainerType, string BinName, bool IsPutBack = false, Action<List<BinItemSelection>> OnAcceptAction = null)
        {
            try
            {
                InitializeComponent();
                // These values are set before LoadData is called, so they are in place when the
                // view model's load starts.
                ViewModel.BinItemSelections = BinItemSelections;
                ViewModel.ShippingContainerType = ShippingContainerType;
                ViewModel.BinName = BinName;
                ViewModel.IsPutBack = IsPutBack;
                ViewModel.OnAcceptAction = OnAcceptAction;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Being async void, this lets the constructor return before loading finishes. Exceptions
        /// must be caught here because no task carries them to a caller.
        /// </summary>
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

        /// <summary>
        /// Scans reach this page through IScanHandler, but every barcode is ignored.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            // no action
        }
    }
}
