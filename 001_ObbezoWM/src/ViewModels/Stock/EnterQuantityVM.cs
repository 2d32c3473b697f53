/*
 * Lets the user set a quantity, starting from an existing value, by scanning, by a weighing scale
 * or by step buttons, and hands the final value to a callback supplied by the caller. The Factory
 * delegate lets Autofac build the view model from the four runtime arguments while it injects the
 * services. Scan and weight input overwrite Quantity outright; increase and decrease step by one,
 * and decrease is clamped at zero. Continue runs the callback with the current quantity and then
 * pops the page inside LoadAction, wrapped in a NoOverlapCommand; failures are logged and shown in
 * an error alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Classses;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models;
using Autofac;

namespace Obbezo.WM.ViewModels.Stock
{
    public class EnterQuantityVM : WHNavigationViewModel, IScanHandler, IWeighingScaleHandler
    {
        /// <summary>
        /// An Autofac delegate factory: its arguments fill the constructor's non-service
        /// parameters, and the container supplies the rest.
        /// </summary>
        public delegate EnterQuantityVM Factory(string description, decimal ExistingQuantity, Action<decimal> OnQuantityEnteredAction, string pageTitle);

        /// <summary>
        /// May be null; Continue then only pops the page.
        /// </summary>
        private readonly Action<decimal> _onQuantityEnteredAction;

        public EnterQuantityVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler,
                                IStockItemCoordinator sic, string description, decimal ExistingQuantity, Action<decimal> OnQuantityEnteredAction, string pageTitle)
                                : base(ds, repo, errorHandler)
        {
            _onQuantityEnteredAction = OnQuantityEnteredAction;
            Description = description;
            Quantity = ExistingQuantity;
            PageTitle = pageTitle;
        }

        private string _description;
        public string Description 
        { 
            get => _description;
            set 
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        private decimal _quantity;
        public decimal Quantity 
        { 
            get { return _quantity; }
            set
            {
                // Decimal equality is numeric, so changing 1.0 to 1.00 counts as unchanged and
                // raises no notification.
                if (System.Decimal.Equals(_quantity, value)) return;
                _quantity = value;
                OnPropertyChanged();
            }
	    }


        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal)) return;
                _pageTitle = value;
                OnPropertyChanged();
            }
        }


        private bool _isShowWeightIcon;
        public bool IsShowWeightIcon
        {
            get => _isShowWeightIcon;
            set
            {
                if (_isShowWeightIcon == value) return;
                _isShowWeightIcon = value;
                OnPropertyChanged();
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // The scanned quantity replaces the current value rather than adding to it: an
                // existing quantity of 5 followed by a scan of 2 gives 2.
                Quantity = barcode.BarCodeQuantity;                                              
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// A scale reading also replaces the value outright.
        /// </summary>
        public async Task HandleWeight(decimal quantity)
        {
            Quantity = quantity;
        }


        /// <summary>
        /// Each command is created once and cached in its field, so bindings keep getting the same
        /// instance.
        /// </summary>
        RelayCommand _changeQuantity;
        public ICommand ChangeQuantityCommand
        {
            get
            {
                return _changeQuantity ?? (_changeQuantity = new RelayCommand(async () => { }, () => {
                    return true;
                }, this));
            }
        }

        RelayCommand _increaseQuantity;
        public ICommand IncreaseQuantityCommand
        {
            get
            {
                return _increaseQuantity ?? (_increaseQuantity = new RelayCommand(async () =>
                {
                    // The step goes through the setter and keeps any fraction: 2.5 becomes 3.5.
                    Quantity++;
                }, () =>
                {
                    return true;
                }, this));
            }
        }

        RelayCommand _decreaseQuantity;
        public ICommand DecreaseQuantityCommand
        {
            get
            {
                return _decreaseQuantity ?? (_decreaseQuantity = new RelayCommand(async () =>
                {
                    // The clamp runs after the decrement, so 0.5 goes to -0.5 and then to 0,
                    // raising PropertyChanged twice; 3 simply becomes 2.
                    Quantity--;                   
                    if (Quantity < 0) Quantity = 0;
                }, () =>
                {
                    return true;
                }, this));
            }
        }

        /// <summary>
        /// Unlike the cached step commands, a new command is built on each property read.
        /// </summary>
        public ICommand ContinueCommand => new NoOverlapCommand(new Command(async () =>
        {
            try
            {
                await LoadAction(async () =>{
                    // The callback runs before the pop, so the caller receives the value while
                    // this page is still on the stack.
                    _onQuantityEnteredAction?.Invoke(Quantity);
                    await PopAsync(); 
                }, "Entering quantity");
            }
            catch (Exception ex)
            {         
                // The failure is logged first, and the exception's message is then shown to the
                // user with an error sound.
                ErrorHandler.HandleError(ex, "Failed");
				RequestAlert("Error", "Failed - " + ex.Message, "Ok", WMSoundPlayer.Sounds.Error);
            }
        }));
	}
}
