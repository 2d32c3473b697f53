/*
 * A Xamarin.Forms page that resolves its AddSOPLineVM from the Autofac container, uses it as the
 * binding context, hands it the SOPOrderReturn it was created with, and starts loading its data.
 * Barcode scans reaching the page through IScanHandler are passed on to the same view model.
 * Failures in construction, loading and scanning are reported to the resolved IErrorHandler
 * instead of propagating.
 */
using System;
using System.Threading.Tasks;

using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSOPLine : IScanHandler
    {
        #region Private Data

        private AddSOPLineVM evw;

        #endregion

        #region Public Properties

        public AddSOPLineVM ViewModel
        {
            get { return evw; }
            set
            {
                // Skipping an equal value means no PropertyChanged is raised for ViewModel when
                // nothing changed.
                if (Equals(evw, value))
                {
                    return;
                }

                evw = value;
                OnPropertyChanged("ViewModel");
            }
        }

        #endregion

        #region Constructors

        public AddSOPLine(SOPOrderReturn SOPOrderReturn)
        {
            try
            {
                InitializeComponent();
                // One instance serves as both BindingContext and ViewModel, so the XAML bindings
                // see the object that LoadData and HandleScan act on.
                BindingContext = ViewModel = AppContainer.Container.Resolve<AddSOPLineVM>();
                // Set before LoadData so the load has the order to work with.
                ViewModel.SOPOrderReturn = SOPOrderReturn;
                // LoadData is async void, so the constructor returns before loading finishes, and
                // load failures are caught inside LoadData rather than by this try.
                LoadData();

            }
            catch (Exception exception)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exception, "", false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// No caller can await this, so exceptions from the view model's load must be handled here.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception exception)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exception, "", false);
            }
        }

        #endregion

        #region Implemented Methods

        /// <summary>
        /// Scan failures are reported here rather than thrown back to whoever delivered the scan.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception exception)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exception, "", false);
            }
        }

        #endregion
    }
}
