/*
 * Runs the despatch screen for one sales order as a tabbed page. The constructor resolves the view
 * model from the container, sets role flags on it, starts loading, removes tabs that the role or
 * order does not need, and binds each remaining tab to a child view model. Barcode scans go to the
 * view model, tagged with the context of the current tab. Tab changes reload data when the view
 * model sets RequiresRefresh. The timer starts for van packers or pickers, and OnAppearing
 * restarts it after OnDisappearing has set IsStopTimer. Every handler passes exceptions to the
 * resolved IErrorHandler.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.ViewModels.SOP;
using System.Threading.Tasks;
using DespatchContext = Obbezo.WM.ViewModels.SOP.DespatchSOPVM.Context;
using System.Linq;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.SOP;

namespace Obbezo.WM.Views.SOP
{
	public partial class DespatchSOP : TabbedPage, IScanHandler, IHasColor
    {
        private DespatchSOPVM ViewModel;

        public Color Color
        {
            get { return Color.Blue; }
        }

        public DespatchSOP(SOPOrderReturn SOPOrderReturn, bool IsZonePacker = false, bool IsZonePicker = false, System.Collections.Generic.List<ObbezoWABZone> PickerSelectedZones = null, bool HideToPickTab = false, string Store = "", bool IsWavePack = false)
        {
            try
            {
                InitializeComponent();
                // The container factory builds the view model from the order, and the page and the
                // field share that one instance.
                BindingContext = ViewModel = AppContainer.Container.Resolve<DespatchSOPVM.Factory>()(SOPOrderReturn);
                ViewModel.Store = Store;
                ViewModel.IsVanPacker = IsZonePacker;
                ViewModel.IsVanPicker = IsZonePicker;
                ViewModel.PickerSelectedZones = PickerSelectedZones;
                ViewModel.IsWavePack = IsWavePack;

                if (ViewModel.IsVanPacker)
                {
                    // For a van packer, packing is enabled only as far as EnableVanPacking allows.
                    ViewModel.EnablePacking = ViewModel.EnableVanPacking;
                }

                // The wave info tab is kept only for a wave pick or pack that is not a
                // TiltedPdPick order; otherwise it is removed.
                if ((ViewModel.IsWavePick || ViewModel.IsWavePack) && !SOPOrderReturn.TiltedPdPick)
                {
                    ViewModel.WaveInfoVM = WaveInfo.ViewModel;
                }
                else
                {
                    if (Children.Contains(WaveInfo))
                        Children.Remove(WaveInfo);
                }

                // LoadData is async void, so the constructor goes on once it reaches its first
                // await, and the tab checks below do not wait for loading to finish.
                LoadData();

                if (ViewModel.SOPInfoVM.HideTab)
                {
                    Children.Remove(InfoPage);
                }
                else
                {
                    InfoPage.BindingContext = ViewModel.SOPInfoVM;
                }

                ToPickPage.BindingContext = ViewModel.ToPickVM;
                ToPickPage.Title = ViewModel.ToPickTabText;

                PickedPage.BindingContext = ViewModel.PickedVM;

                if (!ViewModel.ShowPackedList)
                {
                    Children.Remove(this.PackedPage);
                }
                else
                {
                    this.PackedPage.BindingContext = ViewModel.PackedVM;
                }

                // If Van Picker is in action then hide others tabs

                if (ViewModel.IsVanPicker)
                {
                    // A van picker loses the info, picked and packed tabs. The Contains checks
                    // stop a second removal when an earlier step has already taken a tab out.
                    if (Children.Contains(InfoPage))
                        Children.Remove(InfoPage);

                    if (Children.Contains(PickedPage))
                        Children.Remove(PickedPage);

                    if (Children.Contains(PackedPage))
                        Children.Remove(PackedPage);
                }

                if (HideToPickTab)
                {
                    if (Children.Contains(ToPickPage))
                        Children.Remove(ToPickPage);
                }

                // This is subscribed only after the tabs are pruned and bound.
                this.CurrentPageChanged += DespatchSOP_CurrentPageChanged;

                if (ViewModel.IsVanPacker || ViewModel.IsVanPicker)
                {
                    ViewModel.InitialiseTimer();
                }
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        async void DespatchSOP_CurrentPageChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (ViewModel.RequiresRefresh)
                {
                    // The flag is cleared before the await, so a tab change made during this load
                    // does not start another reload.
                    ViewModel.RequiresRefresh = false;
                    await ViewModel.LoadData();
                }

                if ((listPackedDespatchBins != null) && (listPackedDespatchBins.ItemsSource != null) && (listPackedDespatchBins != null))
                {
                    // Each bin gets 49 units of height, so 3 bins give 147. Cast throws if any
                    // item is not a string, and the catch below handles that.
                    listPackedDespatchBins.HeightRequest = 49 * listPackedDespatchBins.ItemsSource.Cast<string>().Count();
                    listPackedDespatchBins.MinimumHeightRequest = 49 * listPackedDespatchBins.ItemsSource.Cast<string>().Count();
                }
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async void LoadData()
        {
            try
            {
                // The back button stays hidden while loading and comes back in finally, even if
                // the load fails.
                NavigationPage.SetHasBackButton(this, false);

                await ViewModel.LoadData();
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            finally
            {
                NavigationPage.SetHasBackButton(this, true);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // A scan made while the packed tab or any tab not listed here is current is not
                // passed on.
                if (CurrentPage == PickedPage)
                {
                    await ViewModel.HandleScan(barcode, DespatchContext.Picked);
                }
                else if (CurrentPage == ToPickPage)
                {
                    await ViewModel.HandleScan(barcode, DespatchContext.ToPick);
                }
                else if (CurrentPage == InfoPage)
                {
                    await ViewModel.HandleScan(barcode, DespatchContext.Info);
                }
                else if (CurrentPage == WaveInfo)
                {
                    await ViewModel.HandleScan(barcode, DespatchContext.WaveInfo);
                }
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                var parentPage = Xamarin.Forms.Application.Current.MainPage;

                if (parentPage.Navigation.NavigationStack.Count > 0 )
                {
                    // The view model is asked only when this page is the top of the main page's
                    // stack, and it leaves the page by calling the base back handler through the
                    // callback.
                    if (parentPage.Navigation.NavigationStack[parentPage.Navigation.NavigationStack.Count - 1] == this) // check it is trully the top page
                        ViewModel.OnBackButtonPressed(() => { base.OnBackButtonPressed(); });
                }
                
                // Returning true consumes the back press, so the page closes only through that
                // callback.
                return true;
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // Returning false after an error lets the platform handle the back press as usual.
                return false;
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                // IsStopTimer is set by OnDisappearing, so returning to this page restarts the
                // timer once and clears the flag.
                if (ViewModel.IsStopTimer)
                {
                    ViewModel.IsStopTimer = false;
                    ViewModel.InitialiseTimer();
                }
                base.OnAppearing();
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }            
        }
        protected override void OnDisappearing()
        {
            try
            {
                // The flag marks the timer as stopped while the page is hidden, and OnAppearing
                // uses it to start the timer again.
                ViewModel.IsStopTimer = true;
                base.OnDisappearing();
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

    }

}
