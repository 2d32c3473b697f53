/*
 * Lets the user step one ShippingContainer's Length, Height, Width and Weight up or down by 1.
 * Each command writes straight into Box, and ConfirmOKCommand only closes the page, so there is no
 * separate save step here. Every command catches its own exceptions and passes them to
 * ErrorHandler. That includes the NullReferenceException raised when Box has not been set.
 */
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class BoxDimensionsEntryVM : WHNavigationViewModel
    {
        #region Constructor
        public BoxDimensionsEntryVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Container being edited; set it before any command runs.
        /// </summary>
        private ShippingContainer _box = null;
        public ShippingContainer Box
        {
            get => _box;
            set
            {
                if (Equals(_box, value)) { return; }
                _box = value;
                OnPropertyChanged(nameof(Box));
            }
        }
        #endregion
        #region Commands
        /// <summary>
        /// Each getter builds a new Command. Decrease rule: a value of 1 or more drops by 1, and
        /// anything below 1 becomes 0, so the result is never negative; e.g. 3 becomes 2, 0 stays
        /// 0, and -2 is reset to 0.
        /// </summary>
        public ICommand DecreaseLengthCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        if (Box.Length >= 1)
                        {
                            Box.Length = Box.Length - 1;
                        }
                        else
                        {
                            Box.Length = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        /// <summary>
        /// Increase has no upper limit; each tap adds exactly 1.
        /// </summary>
        public ICommand IncreaseLengthCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        Box.Length = Box.Length + 1;
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        /// <summary>
        /// Same clamp as DecreaseLengthCommand, applied to Height.
        /// </summary>
        public ICommand DecreaseHeightCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        if (Box.Height >= 1)
                        {
                            Box.Height = Box.Height - 1;
                        }
                        else
                        {
                            Box.Height = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        /// <summary>
        /// Height increase, unbounded, one step per tap.
        /// </summary>
        public ICommand IncreaseHeightCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        Box.Height = Box.Height + 1;
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        /// <summary>
        /// Same clamp as DecreaseLengthCommand, applied to Width.
        /// </summary>
        public ICommand DecreaseWidthCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        if (Box.Width >= 1)
                        {
                            Box.Width = Box.Width - 1;
                        }
                        else
                        {
                            Box.Width = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        public ICommand IncreaseWidthCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        Box.Width = Box.Width + 1;
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        /// <summary>
        /// Same clamp as DecreaseLengthCommand, applied to Weight; e.g. 1 becomes 0 and 0 stays 0.
        /// </summary>
        public ICommand DecreaseWeightCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        if (Box.Weight >= 1)
                        {
                            Box.Weight = Box.Weight - 1;
                        }
                        else
                        {
                            Box.Weight = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        public ICommand IncreaseWeightCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        Box.Weight = Box.Weight + 1;
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        /// <summary>
        /// Only closes the page; the edited values are already on Box.
        /// </summary>
        public ICommand ConfirmOKCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        await PopAsync();
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        #endregion
        #region Factory

        /// <summary>
        /// Parameterless delegate for creating instances, leaving the constructor's services to
        /// whoever resolves it.
        /// </summary>
        public delegate BoxDimensionsEntryVM Factory();

        #endregion
    }
}
