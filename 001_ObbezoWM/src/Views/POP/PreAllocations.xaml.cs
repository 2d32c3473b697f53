/*
 * Code-behind that passes the line IDs to its view model and starts loading; errors go to the
 * error handler.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.POP;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.POP
{
    /// <summary>
    /// Shows the stock set aside in advance for the given purchase order lines.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreAllocations : ViewPage<PreAllocationsVM>
    {
        public PreAllocations(List<long> popOrderReturnLineIDs)
        {
            try
            {
                InitializeComponent();
                // The IDs must be set before LoadData runs, since loading happens right after.
                ViewModel.POPOrderReturnLineIDs = popOrderReturnLineIDs;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// This is async void so the constructor can fire it off; failures are caught here.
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
    }
}
