/*
 * Lists a sales order's boxes so dimensions can be entered for each, then despatches them. Boxes
 * is supplied from outside, and the list shown is Boxes without the UNBOXED entry and without
 * sales-order boxes. Picking a box opens a BoxDimensionsEntry page for it. DespatchCommand and
 * DespatchSuppressingBoxDimensionEntry both go through DespatchInternal, which closes this page,
 * builds a BoxSelectionDespatchRequest and hands it to BoxSelectionDespatchButtonFunc before
 * clearing the user lock.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Views.SOP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes.Enums;

namespace Obbezo.WM.ViewModels.SOP
{
    public class BoxDimensionSelectionVM : WHListVM<ShippingContainer>, IScanHandler
    {
        private List<ShippingContainer> _boxes;
        public bool DespatchAllPicked = false;
        public List<TraceableKitRequest> TraceableKits = null;
        /// <summary>
        /// Source for both the displayed list and the despatch request; set it before the list
        /// loads, because LoadDataInternal reads it directly.
        /// </summary>
        public List<ShippingContainer> Boxes
        {
            get => _boxes;
            set
            {
                if (Equals(_boxes, value)) { return; }
                _boxes = value;
                OnPropertyChanged(nameof(Boxes));
            }
        }
        private Func<BoxSelectionDespatchRequest, Task> _boxSelectionDespatchButtonFunc = null;
        /// <summary>
        /// Callback that performs the actual despatch; this view model only builds the request and
        /// awaits this call.
        /// </summary>
        public Func<BoxSelectionDespatchRequest, Task> BoxSelectionDespatchButtonFunc
        {
            get => _boxSelectionDespatchButtonFunc;
            set
            {
                if (Equals(_boxSelectionDespatchButtonFunc, value)) { return; }
                _boxSelectionDespatchButtonFunc = value;
                OnPropertyChanged(nameof(BoxSelectionDespatchButtonFunc));
            }
        }
        public override string LoadingMessage
        {
            get { return "Loading Boxes"; }
        }

        public BoxDimensionSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        #region Methods
        /// <summary>
        /// Filters the in-memory Boxes rather than fetching anything. Number is upper-cased before
        /// comparing, so "unboxed" and "Unboxed" are dropped too; a box stays only if it is neither
        /// that entry nor a SalesOrderBox.
        /// </summary>
        protected override async Task<IEnumerable<ShippingContainer>> LoadDataInternal()
        {
            try
            {
                return from w in Boxes
                       where w.Number.ToUpper() != "UNBOXED" && w.ShippingContainerType != ShippingContainerType.SalesOrderBox
                       select w;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Scans arrive through IScanHandler but have no effect on this screen.
        /// </summary>
        public async Task HandleScan(Models.Infrastructure.Barcode barcode) { }

        #region Item Selected Command

        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    // A new Command is built on each get; the tapped container is passed to the
                    // entry page together with this page's Title.
                    return new Command<ShippingContainer>(async item => {
                        await PushAsync(new BoxDimensionsEntry(Title, item));
                    });
                }
                catch (Exception e)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                    return null;
                }
            }
        }
        #endregion

        #region Despatch Command
        public ICommand DespatchCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        await DespatchInternal();
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Same despatch path as DespatchCommand, for code that awaits completion directly.
        /// </summary>
        public async Task DespatchSuppressingBoxDimensionEntry()
        {
            try
            {
                await DespatchInternal();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Set once a despatch starts and never cleared here, so later calls on the same instance
        /// do nothing.
        /// </summary>
        private bool isDespatchRun = false;
        private async Task DespatchInternal()
        {
            try
            {
                if (!isDespatchRun)
                {
                    await LoadAction(async () => {
                        isDespatchRun = true;
                        await PopAsync();


                        var request = new BoxSelectionDespatchRequest();
                        request.IsDespatchAllPicked = DespatchAllPicked;
                        // Counts every entry in Boxes, including those the list hides; e.g. three
                        // listed boxes plus an UNBOXED entry gives 4.
                        request.NumberOfBoxes = Boxes.Count;
                        request.TraceableKits = TraceableKits;
                        request.Boxes = Boxes;


                        await BoxSelectionDespatchButtonFunc?.Invoke(request);
                        // Runs only after the callback completes; if the callback throws, the lock
                        // is not cleared here and the exception goes to the caller's error
                        // handler.
                        await DataService.ClearUserLock();
                    }, "Despatching Sales Order");
                }

            }
            catch
            {
                throw;
            }
        }
        #endregion

        #endregion
    }
}
