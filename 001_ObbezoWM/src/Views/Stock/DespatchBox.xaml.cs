/*
 * Wraps a despatch-box view model in a page: the constructor hands all of its arguments to the
 * view model and starts a load, and scans arriving through IScanHandler are passed on to the same
 * view model, with any exception sent to the container's error handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DespatchBox : ViewPage<DespatchBoxVM>, IScanHandler {
        public DespatchBox(
            BoxForeignType ForeignType,
            long ForeignID,
            string reference,
            string SelectedCourier,
            bool ShowToteOption,
            List<ShippingContainer> Boxes,
            List<PickListItem> PickListItemsInBoxes,
            Func<ShippingContainer, Task> boxSelectedAction
        ) {
            try {
                InitializeComponent();

                ViewModel.ForeignType = ForeignType;
                ViewModel.ForeignID = ForeignID;
                ViewModel.Reference = reference;
                ViewModel.ShowToteOption = ShowToteOption;
                ViewModel.Boxes = Boxes;
                ViewModel.PickListItemsInBoxes = PickListItemsInBoxes;
                ViewModel.BoxSelectedAction = boxSelectedAction;
                ViewModel.ObbezoCourierDelServiceDesc = SelectedCourier;

                // All values are assigned before this call, so any of them the load reads are
                // already set.
                ViewModel.LoadData(true);
            } catch (System.Exception ex) {
                // Catching here lets construction finish even when setup or loading throws.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode) {
            try {
                // Awaiting inside the try means an exception thrown by the asynchronous scan work
                // is caught here too.
                await ViewModel.HandleScan(barcode);
            } catch (System.Exception ex) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
