/*
 * Loads the bin list for a given stocktake through its view model and passes barcode scans to that
 * view model. Exceptions from construction, loading and scanning go to the error handler resolved
 * from the container and are not rethrown.
 */
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StorageEverywhere;

using StorageEverywhere.Abstractions;
using Obbezo.WM.Models.Infrastructure;
using System.Threading.Tasks;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicStocktakeBinList : IScanHandler
    {
        public DynamicStocktakeBinList (Stocktake oStocktake)
        {
            try
            {
                InitializeComponent ();
                // The stocktake is assigned before LoadData starts, so the load can use it.
                this.ViewModel.Stocktake = oStocktake;

                LoadData();
            }
            catch( Exception ex )
            {
                // Show the exception
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }    
        }

        /// <summary>
        /// This is async void, so the constructor returns before loading finishes and its catch
        /// cannot see load errors; this method catches them itself.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await this.ViewModel.LoadData( true );
            }
            catch ( Exception ex )
            {
                // Show the exception
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }  
        }

        public async Task HandleScan( Barcode barcode )
        {
            try
            {
                // Scan errors are reported here, so the task returned to the caller completes
                // without faulting.
                await this.ViewModel.HandleScan( barcode );
            }
            catch ( Exception ex )
            {
                // Show the exception
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }  
        }
    } // End of class
} // End of namespace
