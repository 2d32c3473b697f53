/*
 * Shows a stock transfer's details as a list of label/value pairs and offers two actions on the
 * transfer. Adding items opens a bin-and-stock selection page. Its callback,
 * AddTransferItemAction, posts the chosen lines to the data service, then sends a refresh message,
 * a toast and a success sound. Choosing a box opens a box selection page whose callback,
 * SelectedBox, makes the box current and records it in Boxes, which is handed to the next box
 * selection. The current box is also copied into each bin selection page. Its description and
 * visibility are derived properties that CurrentBox's setter announces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;
using static Obbezo.WM.Models.AppContainer;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class StockTransferInfoVM : WHListVM<Tuple<string, string>>
    {
        private StockTransferModel _StockTransferModel;
        private bool _IsDespatchMode;

        public override string LoadingMessage => "Loading Info";

        /// <summary>
        /// Selecting a row runs an empty command, so the list is display-only.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command(() =>
        {
        });

        public StockTransferInfoVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, StockTransferModel stockTransferModel, bool IsDespatchMode) 
                                    : base(ds, repo, errorHandler)
        {
            try
            {
                _StockTransferModel = stockTransferModel;
                _IsDespatchMode = IsDespatchMode;
            }
            catch (Exception e)
            {
                Container.Resolve<IErrorHandler>().HandleError(e);
               
            }

        }

        /// <summary>
        /// Rows are built in a fixed order and then adjusted by index. The starting order is
        /// reference 0, description 1, priority 2, from warehouse 3, despatch date 4, special
        /// instructions 5, requested date 6 and delivery address 7. Both dates use dd/MM/yy and are
        /// empty when absent.
        /// </summary>
        protected override async Task<IEnumerable<Tuple<string, string>>> LoadDataInternal()
        {
            try
            {
                var output = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Stock transfer reference", _StockTransferModel.Reference),
                    new Tuple<string, string>("Description", _StockTransferModel.Description),
                    new Tuple<string, string>("Priority", _StockTransferModel.Priority != 0 ? _StockTransferModel.Priority.ToString("0") : ""),
                    new Tuple<string, string>("From warehouse", _StockTransferModel.SourceWarehouseName),
                    new Tuple<string, string>("Despatch date", _StockTransferModel.DespatchDate.HasValue ? _StockTransferModel.DespatchDate.Value.ToString("dd/MM/yy") : ""),
                    new Tuple<string, string>("Special instructions", _StockTransferModel.SpecialInstructions),
                    new Tuple<string, string>("Requested date", _StockTransferModel.RequiredDate.HasValue ? _StockTransferModel.RequiredDate.Value.ToString("dd/MM/yy") : ""),
                    new Tuple<string, string>("Delivery address", _StockTransferModel.DeliveryAddress)
                };

                if (_StockTransferModel.TransferMethod == (int)WarehouseTransferMethod.Project)
                {
                    // Index 6 puts the destination row after special instructions and before
                    // requested date. That row is the project number for project transfers and to
                    // warehouse otherwise.
                    output.Insert(6, new Tuple<string, string>("Project number", _StockTransferModel.ProjectReference));
                }
                else
                {
                    output.Insert(6, new Tuple<string, string>("To warehouse", _StockTransferModel.Destination));
                }
                
                // This runs after the insert, which lies above index 2, so index 2 is still the
                // priority row. A zero priority leaves 8 rows, otherwise 9.
                if (_StockTransferModel.Priority == 0) output.RemoveAt(2);

                return output;
            }
            catch (Exception e)
            {
                // On failure the error is reported and null is returned instead of a list.
                Container.Resolve<IErrorHandler>().HandleError(e);
                return null;
            }

        }

        public ICommand OnAddTransferItemCommand => new Command(async () =>
        {
            await AddTransferItemCommand();
        });

        public async Task AddTransferItemCommand()
        {
            try
            {
                
                // AddTransferItemAction is the callback the page runs with the chosen items.
                // CurrentBox is copied into the page's view model before the page is pushed.
                var ActionPage = new BinAndStockSelection(AddTransferItemAction, true, null, false, StockQuantityRecord.FunctionTypes.WarehouseTransferStockLocationSelection);
                        ActionPage.ViewModel.CurrentBox = CurrentBox;
                await PushAsync(ActionPage);

            }
            catch (Exception e)
            {
                Container.Resolve<IErrorHandler>().HandleError(e);
                
            }
        }

        /// <summary>
        /// Declared async void to match the page callback. If posting fails, the inner catch skips
        /// the refresh message, toast and sound. The outer catch handles a failure of LoadAction
        /// itself, so no exception leaves the void method.
        /// </summary>
        public async void AddTransferItemAction(List<BinItemSelection> items)
        {
            try
            {
                await LoadAction(async () =>
                {
                    try
                    {
                        await DataService.PostNewLinesToStockTransfer(_StockTransferModel, items);

                        // Sent with a new object as sender, so only subscribers for this message
                        // name and an object sender receive it.
                        MessagingCenter.Send(new object(), "SalesOrderRefresh");
                        MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Items added to stock transfer", 3));
                        WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);


                    }
                    catch (Exception e)
                    {
                        Container.Resolve<IErrorHandler>().HandleError(e);
                       
                    }
                }, "Adding stock transfer item");
            }
            catch (Exception e)
            {
                Container.Resolve<IErrorHandler>().HandleError(e);
                
            }
        }

        public String CurrentBoxDescription
        {
            get
            {
                if (CurrentBox == null)
                {
                    return "";
                }

                // Formats as type, colon, number; for example, type T and number 3 give "T: 3".
                return String.Format("{0}: {1}", CurrentBox.ShippingContainerType, CurrentBox.Number);
            }
        }

        public bool CurrentBoxVisibleAtPicking
        {
            get { return CurrentBox != null; }
        }

        private ShippingContainer _CurrentBox;

        public ShippingContainer CurrentBox
        {
            get { return _CurrentBox; }
            set
            {
                // Equals skips notifications when the same box is set again. Both derived
                // properties are announced because they read CurrentBox.
                if (Equals(_CurrentBox, value))
                {
                    return;
                }

                _CurrentBox = value;
                OnPropertyChanged("CurrentBoxDescription");
                OnPropertyChanged("CurrentBoxVisibleAtPicking");
                OnPropertyChanged();
            }
        }

        public ICommand SelectBoxCommand => new Command(() =>
                {
                    selectBoxCommand();
                });
        
        private async void selectBoxCommand()
        {
            try
            {
                // Passes the boxes known so far, plus SelectedBox as the callback for the chosen
                // box.
                var ActionPage = new BoxSelection(BoxForeignType.StockTransfer, _StockTransferModel.StockTransferID, _StockTransferModel.Reference, false, Boxes, SelectedBox, 1);
                await PushAsync(ActionPage);
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        /// <summary>
        /// The item must be non-null, because its Number is read. A box is added only when no
        /// listed box has the same Number, so re-picking a listed box changes CurrentBox without
        /// duplicating it. The list changes in place, raising no Boxes notification.
        /// </summary>
        private async Task SelectedBox(ShippingContainer item)
        {
            CurrentBox = item;
            if (!Boxes.Any(a => a.Number == item.Number))
            {
                Boxes.Add(item);
            }

            OnPropertyChanged("CurrentBoxVisibleAtPicking");
        }

        /// <summary>
        /// Starts empty and grows through SelectedBox; the setter compares lists by reference.
        /// </summary>
        private List<ShippingContainer> _Boxes = new List<ShippingContainer>();

        public List<ShippingContainer> Boxes
        {
            get => _Boxes;
            set
            {
                if (_Boxes == value)
                {
                    return;
                }

                _Boxes = value;
                OnPropertyChanged("Boxes");
            }
        }
    }

}
