/*
 * Moves every picked item in the list to a bin the user types in, then records the bin names that
 * come back as local location barcodes. OnMoveTo asks for the destination and sets each item that
 * is not already in that bin to its full requested quantity. It then calls the stock-move pick
 * service once per such item and writes the returned bin back onto the item. If any move ran, it
 * pops the page and passes the last pick result to SuccessHandler. LoadDataInternal hands the list
 * view whatever PickListItems currently holds, so the caller must set that property before
 * loading.
 */
using FFImageLoading.Forms;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Essentials;
using Xamarin.Forms;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Obbezo.WM.ViewModels.SOP
{
    public class MoveToSummaryVM : WHListVM<PickListItem >
    {

        ObservableCollection<PickListItem> _pickListItems;
        public ObservableCollection<PickListItem> PickListItems
        {
            set
            {
                // Skips the change notification when the same collection instance is assigned
                // again.
                if (Equals(_pickListItems, value))
                {
                    return;
                }

                _pickListItems = value;
                OnPropertyChanged();
            }
            get
            {
                return _pickListItems;
            }
        }

        /// <summary>
        /// Set by the caller and invoked after the page is popped, with the result of the last item
        /// moved.
        /// </summary>
        public Action<PickItemResult> SuccessHandler;

        public MoveToSummaryVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler) { }

        public override string LoadingMessage { get { return "Loading picked items"; } }

        public override ICommand ItemSelectedCommand { get;  } 
        protected override async Task<System.Collections.Generic.IEnumerable<PickListItem>> LoadDataInternal()
        {
            return await Task.Run(() => _pickListItems);

        }

        public ICommand OnMoveToCommand => new NoOverlapCommand(async () => { await OnMoveTo(); });
        public async Task OnMoveTo()
        {
            try
            {
                // An empty list only plays the error alert and returns, before any prompt.
                if (!_pickListItems.Any())
                {
                    RequestAlert("No action taken", "No applicable items to move"
                        , "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                
                string Binbarcode = await InputControls.InputBox(_Navigation, "Move To Bin Location", "Enter the destination bin:", "");
                // A null or empty bin entry ends the method with no items changed.
                if (!string.IsNullOrEmpty(Binbarcode))
                {
                    foreach (var oPickListItem in _pickListItems)
                    {
                        // Items whose current bin already matches the entered name are left alone,
                        // so only the others are moved, each with its whole requested quantity.
                        if (oPickListItem.BinItem.Name != Binbarcode)
                            oPickListItem.QuantitySelected = oPickListItem.QuantityRequested;
                    }


                    PickItemResult pickResult = null;
                    await LoadAction(async () =>
                    {
                        // Holds one name per moved item, so moving three items to the same bin
                        // adds that name three times.
                        var newBinNames = new List<string>();
                        foreach (var oPickListItem in _pickListItems)
                        {
                            if (oPickListItem.BinItem.Name != Binbarcode)
                            {
                           
                                oPickListItem.DestinationBinName  = Binbarcode;
                                pickResult = await DataService.WABPick_PickItem(oPickListItem, PickListItem.PickTypeEnum.SPIT_STOCKMOVE,
                                    oPickListItem.SOPOrderReturnID);

                                // The bin returned by the service replaces the item's bin on the
                                // UI thread, while the loop continues on the background task.
                                Device.BeginInvokeOnMainThread(() => oPickListItem.BinItem = pickResult.BinItem); //avoid warning - must be in UI thread
                                newBinNames.Add(pickResult.BinItem.Name);
                            }
                        }


                        // Each returned bin name gets a location barcode marked as a despatch bin,
                        // unless one with that display name is already stored.
                        foreach (var binName in newBinNames)
                        {
                            var existingBarcode = await LocalRepo.SingleOrDefault<Barcode>(c => c.Type == 
                                BarcodeType.Location && c.DisplayName  == binName);
                            if (existingBarcode == null)
                            {
                                var autoScanBarcode = new Barcode { Type = BarcodeType.Location, Value = binName
                                    , DisplayName  = binName, DespatchBin = true };
                                await LocalRepo.Insert(autoScanBarcode);
                            }
                        }
                    }, "Moving Stock", null);


                    // pickResult stays null when every item was already in the entered bin, so the
                    // page stays open and no handler runs.
                    if (pickResult != null) //otherwise we tried some items that are in the bin already
                    {
                        await PopAsync();
                        SuccessHandler?.Invoke(pickResult);
                    }
                }

                        
            }
            catch (Exception ex)
            {
                // Any exception from the prompt, the service calls or the repository goes to the
                // error handler instead of escaping the command.
                ErrorHandler.HandleError(ex);
            }

        }

    }
}
