/*
 * Shows a list of shipping containers taken from Boxes, which callers assign. LoadDataInternal
 * hands Boxes back to the base class whenever the list is loaded. Marking is done by
 * ConfirmItemCommand, which sets IsSelected on the container passed to it.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class SelectBoxesVM : WHListVM<ShippingContainer>, IScanHandler
    {

        #region Constructor

        public SelectBoxesVM(
            IWABDataService ds,
            IAsyncLocalRepository repo,
            IErrorHandler errorHandler,
            IStockItemCoordinator stockItemCoordinator
            ) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = stockItemCoordinator;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Stays null until Boxes is assigned.
        /// </summary>
        private List<ShippingContainer> boxes;

        /// <summary>
        /// The setter compares by reference, so change notification fires only when a different
        /// list instance is assigned; editing the current list in place raises nothing.
        /// </summary>
        public List<ShippingContainer> Boxes
        {
            get { return boxes; }
            set
            {
                if (Equals(boxes, value))
                    return;
                boxes = value;
                OnPropertyChanged();
            }
        }

        private IStockItemCoordinator stockItemCoordinator;

        /// <summary>
        /// Holds the coordinator passed to the constructor; the setter notifies only when the
        /// instance changes.
        /// </summary>
        private IStockItemCoordinator StockItemCoordinator
        {
            get { return stockItemCoordinator; }
            set
            {
                if (Equals(stockItemCoordinator, value))
                    return;
                stockItemCoordinator = value;
                OnPropertyChanged();
            }
        }



        public override string LoadingMessage
        {
            get { return "Loading Boxes"; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns Boxes as it is, so loading before Boxes is assigned yields null.
        /// </summary>
        protected override async Task<IEnumerable<ShippingContainer>> LoadDataInternal()
        {
            return Boxes;
        }

        public async Task HandleScan(Barcode barcode)
        {

            try
            {


            }
            catch (Exception ex)
            {
                // Uses the injected error handler rather than resolving one from the app
                // container.
                ErrorHandler.HandleError(ex);
            }
        }

        #endregion

        #region Commands

        public ICommand ConfirmItemCommand
        {
            get
            {
                // The command parameter is expected to be a ShippingContainer; any other value
                // makes the cast yield null and the assignment throw.
                return new Command((item) => {
                    (item as ShippingContainer).IsSelected = true;
                });
            }
        }
        public ICommand ConfirmCommand
        {
            get
            {
                return new Command(async () => {
                });
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get { return new Command(() => { }); }
        }

        #endregion

    }
}
