/*
 * Routes scanned or typed codes into the despatch item view models and rebuilds a floating action
 * panel for the current tab. Handle takes the page currently shown in PrevView and casts its
 * content's binding context to the items or details view model. Storage barcodes set a storage and
 * add an item; other input either searches the items or runs the details scan command. CheckTitle
 * waits half a second on the main thread, then builds a search-and-camera panel for the items tab
 * or a camera-and-numeric panel for other tabs, and the numeric prompt feeds its text back into
 * Handle.
 */
using System;
using System.Threading.Tasks;
using SuaveControls.FloatingActionButton;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Toasts.Forms.Plugin.Abstractions;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Obbezo.WM.ViewModels;
using Acr.UserDialogs;
using System.Diagnostics;
using FFImageLoading.Svg.Forms;
using ZXing;
using Color = Obbezo.WM.Models.Color;
using Task = System.Threading.Tasks.Task;
using Obbezo.WM.Models.Enums;
using Obbezo.WM.Models.DBObjects;
using System.Collections.ObjectModel;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using ZXing.Net.Mobile.Forms;
namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DespatchSOP : TabbedPage, Obbezo.WM.Classses.IScanHandler, IHasColor
    {
        private sealed partial class ScanInputHelper
        {
            /// <summary>
            /// Pairs the input with true and returns it unchanged.
            /// </summary>
            private static (string, bool) AsAccepted(string input)
            {
                return (input, true);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await this, and the outer catch writes any failure to
        /// debug output. It returns early when PrevView is null because every branch below casts
        /// PrevView.
        /// </summary>
        public async void Handle(string input)
        {
            try
            {

                if (PrevView == null)
                    return;
                // Both sides are upper-cased, so the storage prefix matches regardless of letter
                // case.
                if (input.ToUpper().StartsWith(UK.CosKeyFields.Storage.ToUpper()))
                {
                    // If the barcode resolves to no storage, nothing further happens and the page
                    // is not switched.
                    var stor = await StorageData.GetStorageIDByBarcode(input, true);
                    if (stor != null)
                    {
                        // This cast chain requires PrevView to be a StandartNonDeliveredPage whose
                        // current page is a DespatchSOPItems bound to a details view model; any
                        // mismatch throws and is caught by the outer catch.
                        var vms = (DespatchSOPDetailsViewModel)((DespatchSOPItems)(((StandartNonDeliveredPage)PrevView).CurrentPage).Content).BindingContext;
                        vms.Storage = stor;
                        // Storage is assigned first, so it is already set when AddItemCommand
                        // runs.
                        vms.AddItemCommand.Execute(null);
                        PrevView.CurrentPage = this;
                    }
                }
                else
                {
                    // This compares this page's own Title exactly and case-sensitively, unlike the
                    // lower-cased comparison in CheckTitle.
                    if (this.Title == "Items")
                    {
                        var vm = (DespatchSOPItemsViewModel)((DespatchSOPItems)(((StandartNonDeliveredPage)PrevView).CurrentPage).Content).BindingContext;
                        await vm.Search(input);
                        PrevView.CurrentPage = this;
                    }
                    else
                    {
                        // The inner catch logs a failing scan command the same way the outer one
                        // would.
                        try
                        {
                            ((DespatchSOPDetailsViewModel)((DespatchSOPItems)((StandartNonDeliveredPage)PrevView).CurrentPage).Content.BindingContext).ScanCommand.Execute(input);
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                            Debug.WriteLine(ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
            }


        }

        /// <summary>
        /// Called without await. Rebuilds FAB.Content according to the title of the currently
        /// selected tab.
        /// </summary>
        async void CheckTitle()
        {
            try
            {
                if (CurrentPage == null)
                    return;
                if (CurrentPage.Title == null)
                    return;
                // The title is lower-cased, so "Items" and "ITEMS" both take this branch.
                if (CurrentPage.Title.ToLower() == "items")
                {
                    try
                    {
                        // The view model is fetched before the main-thread callback. A cast
                        // failure is therefore caught here, whereas exceptions inside the callback
                        // are not covered by this try.
                        var vm = (DespatchSOPItemsViewModel)((DespatchSOPItems)((StandartNonDeliveredPage)PrevView).CurrentPage).Content.BindingContext;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The panel is built only after a 500 ms wait.
                            await Task.Delay(500);
                            MessagingCenter.Send(new ActionSearchUpdated(vm.ShowSearchOptions, vm.FillFilterOptions, "Product", "Location"), "ActionSearchUpdated");
                            FABPanel = new FloatingActionPanel()
                            {
                                Buttons = new ObservableCollection<FloatingActionButton>()
                                {
                                    new FloatingActionButton(){TextColor = Color.Black.ToUIColor(), Image = "ic_search.png", Text = "Search", Command = new Command(()=>
                                        {
                                            // The message is sent before ShowSearchOptions is set,
                                            // so it carries the value from before the change.
                                            MessagingCenter.Send(new ActionSearchUpdated(vm.ShowSearchOptions, vm.FillFilterOptions,"Product","Location"), "ActionSearchUpdated");
                                            vm.ShowSearchOptions = true;
                                        }) },
                                    new FloatingActionButton(){TextColor = Color.Black.ToUIColor(), Image = "ic_camera.png", Text = "From Camera", Command = new Command(async ()=>{
                                        await Navigation.PushAsync(new ScannerPage(this));
                                        // Runs once PushAsync has completed, meaning after the
                                        // scanner page is shown, not after a scan.
                                        MessagingCenter.Unsubscribe<ActionSearchUpdated,string>(this, "Scanned");
                                    }) },
                                },
                                StartAngle = 100,
                                EndAngle = 180,
                                DelayIncrement = 0.05,
                                FabColor = Color.White.ToUIColor(),
                                FabImage = SuaveControls.FloatingActionButton.ImageSource.FromFile("ic_dots.png")
                            };
                            // Every expand or collapse of the panel clears the filters and then
                            // refills the filter options.
                            FABPanel.ExpandedChanged += (sender, e) =>
                            {
                                vm.ClearFilers();
                                vm.FillFilterOptions();
                            };
                            // CurrentPage is checked again after the delay. If the user switched
                            // tabs during the 500 ms, or the FAB's content property is not named
                            // FloatingActionPanel, the content is set to null.
                            if (FAB.ContentProperty.PropertyName == "FloatingActionPanel" && CurrentPage == ItemsPage)
                                FAB.Content = FABPanel;
                            else
                                FAB.Content = null;
                        });
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        Debug.WriteLine(ex.StackTrace);
                    }
                }
                else
                {

                    // No view model is needed here, because scanned and typed codes go through
                    // Handle.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(500);
                        FABPanel = new FloatingActionPanel()
                        {
                            Buttons = new ObservableCollection<FloatingActionButton>()
                            {
                                new FloatingActionButton(){TextColor = Color.Black.ToUIColor(), Image = "ic_camera.png", Text = "From Camera", Command = new Command(async ()=>{
                                   // Passes this page, which implements IScanHandler, to the
                                   // scanner.
                                   await Navigation.PushAsync(new ScannerPage(this));
                                })},
                                new FloatingActionButton(){TextColor = Color.Black.ToUIColor(), Image = "ic_numeric_keypad.png", Text = "From Numeric", Command = new Command(async ()=>{
                                    // Numeric input is asked for with a number keypad.
                                    PromptResult result = await UserDialogs.Instance.PromptAsync(new PromptConfig()
                                    {
                                        Title = "Enter Code",
                                        Text = "",
                                        InputType = InputType.Number,
                                        OkText = "Enter",
                                        CancelText = "Back",
                                        Placeholder = ""
                                    });
                                    // Cancelled, null or empty entries are ignored. Otherwise the
                                    // text goes through the same Handle path as a scanned code.
                                    if (result != null && result.Ok && result.Text != null && result.Text != "")
                                    {
                                        Handle(result.Text);
                                    }
                                })},
                            },
                            StartAngle = 100,
                            EndAngle = 180,
                            DelayIncrement = 0.05,
                            FabColor = Color.White.ToUIColor(),
                            FabImage = SuaveControls.FloatingActionButton.ImageSource.FromFile("ic_dots.png")
                        };
                        // Same re-check as the items branch, but against DetailsPage.
                        if (FAB.ContentProperty.PropertyName == "FloatingActionPanel" && CurrentPage == DetailsPage)
                            FAB.Content = FABPanel;
                        else
                            FAB.Content = null;
                    });
                }

            }
            catch (Exception ex)
            {
                // Only exceptions raised before the callback is queued are logged here.
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
            }

        }
    }
}
