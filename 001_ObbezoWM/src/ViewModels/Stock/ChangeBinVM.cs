/*
 * Edits a bin item's priority and saves it. The bin item is assigned through BinItem, and a picker
 * binds to BinPriorityList and BinPrioritySelectedIndex, which turns the 1-based stored priority
 * into a 0-based index. The constructor reads the EnableSmartPicking setting once to choose which
 * label list is shown. Confirming asks whether to apply the change to all items in the bin, then
 * UpdateBins saves it through the data service and pops the page; cancelling only pops.
 */
using System;
using System.Windows.Input;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using System.Linq;
using Obbezo.WM.Classses;
using Autofac;
using FormsToolkit;
namespace Obbezo.WM.ViewModels.Stock
{
    public class ChangeBinVM : WHNavigationViewModel
    {
        private BinItem _BinItem;
        public BinItem BinItem
        {
            get { return _BinItem; }
            set
            {
                // Reassigning the same item raises nothing; the dependent properties are raised
                // because they read _BinItem instead of holding their own values.
                if (Object.Equals(_BinItem, value)) return;
                _BinItem = value;
                OnPropertyChanged("BinItemName");
                OnPropertyChanged("BinPrioritySelectedIndex");

                OnPropertyChanged("BinItem");
               

            }
        }

        /// <summary>
        /// Entry i labels priority i + 1, so order matters; each list has nine entries for
        /// priorities 1 to 9, and priority 1 reads as Returns here but Bulk Storage in the smart
        /// picking list.
        /// </summary>
        private List<string> _BinPriorityList = new List<string> { "1 - Returns", "2 - Default Pick Face Bin", "3 - Overflow", "4 - Other", "5 - Other", "6 - Put Away", "7 - Inspection", "8 - Obbezo Picked Bin", "9 - Bulk Storage" };
        private List<string> _BinPriorityWithSmartPickingList = new List<string> { "1 - Bulk Storage", "2 - Other", "3 - Other", "4 - Overflow", "5 - Default Pick Face Bin", "6 - Put Away", "7 - Inspection", "8 - Obbezo Picked Bin", "9 - Returns" };

        private bool _isEnableSmartPicking;

        public string BinItemName
        {
            // Reads _BinItem directly, so BinItem must be set before a binding reads this or
            // BinPrioritySelectedIndex.
            get { return _BinItem.Name; }

        }

        public long BinPrioritySelectedIndex
        {
            get
            {
                // Priority 3 gives index 2; the setter reverses it, so choosing index 2 stores
                // priority 3.
                return _BinItem.BinPriority - 1;
            }
            set
            {
                if (BinPrioritySelectedIndex == value)
                    return;
                _BinItem.BinPriority = value + 1;
                OnPropertyChanged("BinPrioritySelectedIndex");
            }
        }

        public List<string> BinPriorityList { get {
                if (_isEnableSmartPicking) {
                    return _BinPriorityWithSmartPickingList;
                }
                return _BinPriorityList;
            }
        }
        public delegate ChangeBinVM Factory();

        public ChangeBinVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try {
                bool enableSmartPicking;
                // Waits on the lookup's Result; a missing setting or a value that isn't a boolean
                // leaves enableSmartPicking false.
                _ = Boolean.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableSmartPicking").Result?.Value, out enableSmartPicking);
                _isEnableSmartPicking = enableSmartPicking;
            } catch (Exception ex) {
                // On failure the field keeps its default of false, so the regular priority list is
                // shown.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return;
            }
        }

        public ICommand OnConfirmCommand
        {
            get
            {
                // Each read of the property builds a new Command.
                return new Xamarin.Forms.Command(async () => await ConfirmCommand());
            }
        }
        private async Task ConfirmCommand()
        {
            try
            {

               string  msg = "Would you like to change the priority for all items in this bin?";

                // The answer arrives later through OnCompleted, so this method returns once the
                // message is sent and its catch doesn't cover UpdateBins.
                MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion",
                new MessagingServiceQuestion()
                {
                    Title = "Confirm",
                    Question = msg,
                    Positive = "Yes",
                    Negative = "No",
                    OnCompleted = async proceed => {

                        if (proceed)
                        {
                            // Yes passes the bin's name as BinNameIfSetForAllStockItems; No passes
                            // an empty string there, with the same ID and priority.
                            await UpdateBins(_BinItem.BinItemID, _BinItem.Name, _BinItem.BinPriority);
                        }
                        else
                        {
                            await UpdateBins(_BinItem.BinItemID, "", _BinItem.BinPriority);
                        }


                    }
                });



            }
            catch (Exception x)
            {
                RequestAlert("Error", x.Message, "OK", Classses.WMSoundPlayer.Sounds.Error);
            }

        }
        public ICommand OnCancelCommand
        {
            get
            {
                return new Xamarin.Forms.Command(() => CancelCommand());
            }
        }
        /// <summary>
        /// Declared async void because the Command here takes a plain action.
        /// </summary>
        private async void CancelCommand()
        {
            try
            {
                await PopAsync();
            }
            catch (Exception x)
            {
                RequestAlert("Error", x.Message, "OK", Classses.WMSoundPlayer.Sounds.Error);
            }

        }


        private async Task UpdateBins(long BinItemID, String BinNameIfSetForAllStockItems, long BinPriority)
        {
            try
            {

                // The page pops only after SetBinItem succeeds; if either call throws, the error
                // handler gets it and the page stays open.
                await LoadAction(async () =>
                {
                    try
                    {
                        await DataService.SetBinItem(BinItemID, BinNameIfSetForAllStockItems, BinPriority);
                        await PopAsync();
                    }
                    catch (Exception ex) {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                        return;
                    }

                }, "Updating Bin");
            }
            catch
            {
                throw;
            }

        }
    }

}
