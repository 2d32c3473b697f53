/*
 * Code-behind for a packages page that resizes the incoming box list to the requested count,
 * labels each box, and passes the list, despatch flags, traceable kits and despatch callback to
 * its view model. It then either despatches at once without dimension entry or loads the view
 * model's data asynchronously. Barcode scans are forwarded to the view model. Each entry point
 * reports exceptions through the resolved error handler instead of throwing them.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Autofac;
using Obbezo.WM.ViewModels.SOP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BoxDimensionSelection : ViewPage<BoxDimensionSelectionVM>, IScanHandler
	{
        public BoxDimensionSelection(List<ShippingContainer> Boxes, long SOPOrderReturnID, int NumberOfBoxes, 
            bool DespatchAllPicked, List<TraceableKitRequest> TraceableKits, Func<BoxSelectionDespatchRequest, Task> BoxSelectionDespatchButtonFunc, 
            BoxSelectionDespatchRequest Request, bool IsDisablePackageDimensionPrompt)
        {
            try
            {
                InitializeComponent();

                ViewModel.Title = "Packages";
                // Pads with new unsaved boxes or trims from the end so the list holds exactly
                // NumberOfBoxes, changing the caller's list in place; for example, 2 boxes with
                // NumberOfBoxes 4 gains two, while 5 boxes with NumberOfBoxes 3 loses the last
                // two.
                if (Boxes.Count < NumberOfBoxes)
                {
                    while (Boxes.Count < NumberOfBoxes)
                    {
                        ShippingContainer sc = new ShippingContainer();

                        // An ID of 0 marks a box that has no stored record yet; it starts selected
                        // and tied to this order return.
                        sc.ShippingContainerID = 0;
                        sc.ShippingContainerType = Models.Classes.Enums.ShippingContainerType.Box;
                        sc.Number = "";
                        sc.IsSelected = true;
                        sc.SOPOrderReturnID = SOPOrderReturnID;

                        Boxes.Add(sc);                   
                    }
                }
                else
                {
                    while (Boxes.Count > NumberOfBoxes)
                    {
                        Boxes.RemoveAt(Boxes.Count - 1);
                    }
                }

                int i = 0;
                foreach (ShippingContainer sc in Boxes)
                {
                    i++;
                    // A box with a number is labelled by that number; a blank one gets a position
                    // label, so the third of four becomes "Box 3 of 4".
                    if (sc.Number.Trim() != "")
                        sc.Description = sc.Number;
                    else
                        sc.Description = "Box " + i.ToString("0") + " of " + Boxes.Count.ToString("0");
                }

                ViewModel.Boxes = Boxes;
                ViewModel.DespatchAllPicked = DespatchAllPicked;
                ViewModel.TraceableKits = TraceableKits;

                ViewModel.BoxSelectionDespatchButtonFunc = BoxSelectionDespatchButtonFunc;

                // The flag chooses between despatching straight away without prompting for package
                // dimensions and loading the page's data.
                if (IsDisablePackageDimensionPrompt)
                {
                    ViewModel.DespatchSuppressingBoxDimensionEntry();
                }
                else
                {
                    LoadData();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Async void lets the constructor start the load without awaiting it, so failures must be
        /// caught here because they cannot reach the constructor's catch.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Scans are delegated to the view model, and errors are reported here rather than returned
        /// to the caller.
        /// </summary>
        public async Task HandleScan(Obbezo.WM.Models.Infrastructure.Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
