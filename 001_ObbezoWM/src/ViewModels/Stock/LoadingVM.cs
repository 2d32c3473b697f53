/*
 * Drives a two-step loading screen. The first scanned container that is closed and not yet
 * despatched becomes the selected container. A later valid scan, or a pick from the box selection
 * page, sets the container it is loaded onto. HandleScan looks each scanned container up through
 * the data service inside LoadAction before applying these checks. ConfirmCommand sends both
 * containers to LoadShippingContainerOnTo and closes the page, while RestartCommand clears both
 * choices.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class LoadingVM : WHNavigationViewModel, IScanHandler
    {
        /// <summary>
        /// Null-conditional access means an empty selection renders as ": " instead of throwing.
        /// </summary>
        public string SelectedShippingContainerDescription => $"{SelectedShippingContainer?.ShippingContainerType}: {SelectedShippingContainer?.Number}";
        private ShippingContainer selectedShippingContainer;
        public ShippingContainer SelectedShippingContainer
        {
            get => selectedShippingContainer;
            set
            {
                if (Equals(selectedShippingContainer, value))
                    return;
                selectedShippingContainer = value;
                // The description is computed from the container, so it is raised too; otherwise
                // bound labels would keep showing the old text.
                OnPropertyChanged(nameof(SelectedShippingContainerDescription));
                OnPropertyChanged(nameof(SelectedShippingContainer));
            }
        }

        public string ShippingContainerOntoDescription => $"{ShippingContainerOnto?.ShippingContainerType}: {ShippingContainerOnto?.Number}";
        private ShippingContainer shippingContainerOnto;
        public ShippingContainer ShippingContainerOnto
        {
            get => shippingContainerOnto;
            set
            {
                if (Equals(shippingContainerOnto, value))
                    return;
                shippingContainerOnto = value;
                OnPropertyChanged(nameof(ShippingContainerOntoDescription));
                OnPropertyChanged(nameof(ShippingContainerOnto));
            }
        }

        public LoadingVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        /// <summary>
        /// Each read of the property builds a new Command. Clearing both containers returns the
        /// scan flow to its first step, because HandleScan fills SelectedShippingContainer whenever
        /// it is null.
        /// </summary>
        public ICommand RestartCommand => new Command(() =>
        {
            try
            {
                SelectedShippingContainer = null;
                ShippingContainerOnto = null;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }
        });

        public ICommand ConfirmCommand => new Command(async () =>
        {
            try
            {
                await LoadAction(async () => await this.DataService.LoadShippingContainerOnTo(
                                             SelectedShippingContainer, ShippingContainerOnto), "Loading package", null);
                // PopAsync runs only after LoadAction returns; if an exception reaches this block,
                // the pop is skipped and the page stays open.
                await PopAsync();
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }
        });

        public ICommand SelectBoxCommand => new Command(async () =>
        {
            try
            {
                // The callback assigns the chosen item straight to ShippingContainerOnto, so a
                // picked box skips the closed, despatch and bin checks that scanned containers go
                // through.
                var page = new BoxSelection(BoxForeignType.None, 0, "", false,
                    Boxes: new(), async (item) => ShippingContainerOnto = item, DefaultQuantityForAutoGenerateLabels: 1);
                await PushAsync(page);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }
        });

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Barcode types other than these five fall through the switch and are ignored.
                switch (barcode.Type)
                {
                    case BarcodeType.Box:
                    case BarcodeType.Pallet:
                    case BarcodeType.Container:
                    case BarcodeType.Crate:
                    case BarcodeType.Cage:
                        await LoadAction(async () =>
                        {
                            // The container type is found by subtracting BarcodeType.Bag from the
                            // barcode type, so both enums must keep matching order. For example, a
                            // barcode type one place after Bag maps to container type value 1.
                            var box = await DataService.GetShippingContainer(barcode.DisplayName, (ShippingContainerType)((int)barcode.Type - (int)BarcodeType.Bag), 0, false);
                            if (!box.IsClosed)
                            {
                                RequestAlert("Status", $"The {barcode.Type} is not closed. Please close the {barcode.Type} first.", "OK", WMSoundPlayer.Sounds.Attention);
                                return;
                            }

                            // Any positive receipt id counts as despatched; zero passes the check.
                            if (box.SOPDespatchReceiptID > 0)
                            {
                                RequestAlert("Status", $"The {barcode.Type} is already despatched.", "OK", WMSoundPlayer.Sounds.Attention);
                                return;
                            }

                            // The first accepted scan fills the selection, and every later
                            // accepted scan sets or replaces the target.
                            if (SelectedShippingContainer == null)
                            {
                                SelectedShippingContainer = box;
                                return;
                            }
                            // A target with no bin name is accepted regardless of where the
                            // selected container sits.
                            if (box.CurrentBinName == SelectedShippingContainer.CurrentBinName || string.IsNullOrEmpty(box.CurrentBinName))
                            {
                                ShippingContainerOnto = box;
                                return;
                            }
                            // When the bins differ, neither container changes and only the alert
                            // is shown.
                            RequestAlert("Status", $"{barcode.Type} '{box.Number}' is in bin {box.CurrentBinName} and {SelectedShippingContainer.ShippingContainerType} '{SelectedShippingContainer.Number}' is in bin {SelectedShippingContainer.CurrentBinName}." 
                                                    + Environment.NewLine + Environment.NewLine + "Loading can only be done in the same bin location.", "OK", WMSoundPlayer.Sounds.Attention);
                        }, "Finding Package", null);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }
        }
    }
}
