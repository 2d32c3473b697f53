/*
 * Lists distribution containers for receiving and opens a receive page for the one the user taps,
 * scans or finds by search. Containers come from the data service, ordered by requested delivery
 * date, and a "POReceived" message reloads them. Changes to FilterText re-run FilterList on the
 * list. A scan looks the container up in ListItems and sends it through ItemSelectedCommand, so
 * taps and scans take the same path to the receive page.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Distribution;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.POP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.POP
{

    public class ContainerSelectionVM : WHListWithSearchVM<ObbezoDistContainer>, IScanHandler
    {
        public ContainerSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                // Subscribed in the constructor so that every FilterText change, whether from
                // typing or from code, refilters the list without a separate command.
                this.PropertyChanged += ContainerSelectionVM_PropertyChanged;

                // Each POReceived message triggers a reload, so containers changed by a receipt
                // elsewhere show up here; the handler ignores the service argument.
                AddSubscription("POReceived", async (service) =>
                {
                    await LoadData(true);
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public override string LoadingMessage => "Loading Containers";

        private void ContainerSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "FilterText")
            {
                FilterList();
            }
        }

        protected override void FilterList()
        {
            // An empty or null filter clears any earlier filter rather than applying an
            // always-true predicate.
            if (string.IsNullOrEmpty(FilterText))
            {
                this.ListItems.ClearFilter();
                return;
            }

            var filter = PredicateBuilder.True<ObbezoDistContainer>();

            // Filter ID
            if (!string.IsNullOrEmpty(this.FilterText))
                filter = filter.And(x => x.SearchFunction(x, this.FilterText));

            // The expression built with PredicateBuilder is compiled to a delegate here; each
            // container's own SearchFunction decides whether it matches the text.
            this.ListItems.Filter(filter.Compile());
        }

        protected override async Task<IEnumerable<ObbezoDistContainer>> LoadDataInternal()
        {
            try
            {
                var containers = await DataService.GetObbezoDistContainers();

                // OrderBy is stable, so containers with the same delivery date keep the order the
                // service returned them in.
                return containers.OrderBy(c => c.RequestedDeliveryDate);
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // After the error is reported, null is returned rather than an empty list.
                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Location and traceable item barcodes get an error alert with a sound; every
                // other type, including unknown ones, is treated as a container number.
                switch (barcode.Type)
                {
                    case BarcodeType.Location:
                    case BarcodeType.TraceableItem:
                        this.RequestAlert("Invalid Selection", $"Please scan a Container to select it.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                    default:
                        SelectByContainer(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private void SelectByContainer(string value)
        {
            try
            {
                // The scanned value is matched against either the internal or the actual container
                // number, and the first hit wins; when nothing matches, nothing happens and no
                // alert is shown.
                var container = this.ListItems.FirstOrDefault(c => c.InternalContainerNumber == value || c.ActualContainerNumber == value);
                if(container != null)
                {
                    this.ItemSelectedCommand.Execute(container);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    // A new Command is built on each read of the property; it pushes a
                    // ReceiveContainer page for the chosen container.
                    return new Command<ObbezoDistContainer>(async (item) => {

                        await PushAsync(new ReceiveContainer(item));
                });
            }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }
    }
}
