/*
 * Builds the settings screen's menu as a list of MenuItem entries, each bound to a command that
 * opens a settings page or runs an action. The view model inherits list loading from WHListVM, and
 * LoadDataInternal supplies the items; some entries depend on a stored setting or on preferences.
 * Selecting an item runs that item's own command. The constructor also prepares a version label
 * and a hashed device ID for display. The refresh and log-out commands work through the shared app
 * data coordinator and the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using MvvmHelpers;
using Obbezo.WM.Classses;
using Obbezo.WM.Dependency;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Dependency;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Forms;
using MenuItem = Xamarin.Forms.MenuItem;
using Obbezo.WM.Views.SOP;
using System.Linq;
using Microsoft.AppCenter.Distribute;
using static Obbezo.WM.Models.Classes.Extensions;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class SettingsVM : WHListVM<MenuItem>
    {
        /// <summary>
        /// Holds the coordinator given to the constructor; RefreshDataCommand uses it for the cache
        /// refresh, its running flag and its collected errors.
        /// </summary>
        IAppDataCoordinator AppDataCoordinator;

        public string VersionNoWithAPI { 
            get => versionNoWithAPI;
            set {
                // Raises PropertyChanged only when the text really changes.
                if (string.Equals(versionNoWithAPI, value))
                    return;

                versionNoWithAPI = value;
                OnPropertyChanged();
            } }
        private string versionNoWithAPI;

        /// <summary>
        /// Set once in the constructor to the MD5 hash of the platform device ID; it stays null if
        /// an earlier step there throws.
        /// </summary>
        public string DeviceID { get; }

        public bool EnableSOPZonePickingRestriction {
            get {
                // Reads the stored setting on every access; a missing row or a value that is not
                // "true" or "false" leaves res false.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableSOPZonePickingRestriction")?.Result?.Value, out bool res);
                return res; 
            }
            private set {
                if (EnableSOPZonePickingRestriction == value)
                    return;

                EnableSOPZonePickingRestriction = value;
                OnPropertyChanged();
            }
        }

        public SettingsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator appData) : base(ds, repo, errorHandler)
        {
            try
            {
                // Each step depends on the one before, so a failure skips the rest and is passed
                // to the error handler from the container.
                IVersionNo versionNo = DependencyService.Get<IVersionNo>();
                AppDataCoordinator = appData;
                // For example, version 1.2 with ServerAPIVersion 5 and SoftAPIVersionNumber 3
                // gives "1.2 (API: 5.3)"; preferences that are not set show as 0.
                VersionNoWithAPI = $"{versionNo.Version} (API: {Preferences.Get("ServerAPIVersion", 0)}.{Preferences.Get("SoftAPIVersionNumber", 0)})";
                IDeviceInfo devInfo = DependencyService.Get<IDeviceInfo>();
                DeviceID = devInfo.GetDeviceID().CalculateMD5Hash();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        protected override Task<IEnumerable<MenuItem>> LoadDataInternal()
        {
            // The order of this list is the order on screen, and the conditional items are
            // inserted at their fixed positions.
            List<MenuItem> ret = new List<MenuItem>()
            {
                new MenuItem()
                {
                    Text = "Refresh Application Data",
                    Command = RefreshDataCommand
                },

                new MenuItem()
                {
                    Text = "Print Service Status",
                    Command = PrintServiceStatusCommand
                },

                new MenuItem()
                {
                    Text = "Barcode Search",
                    Command = BarcodeSearchCommand
                }
            };

            // The picking zone entry appears only when the stored SOP zone restriction setting is
            // true.
            if (EnableSOPZonePickingRestriction)
            {
                ret.Add(new MenuItem()
                {
                    Text = "Change Picking Zone",
                    Command = ChangePickingZoneCommand
                });
            }

            ret.Add(new MenuItem()
            {
                Text = "Display Settings",
                Command = DisplaySettingsCommand
            });

            ret.Add(new MenuItem()
            {
                Text = "Default Printer Settings",
                Command = SetDefaultPrintersDataCommand
            });

            ret.Add(	new MenuItem()
            {
                Text = "Bluetooth Devices Settings",
                Command = BluetoothDeviceListCommand
            });

            // Both preferences default to true, so this entry is hidden only when both have been
            // saved as false.
            if(Preferences.Get("AccessWeighingScales", true) || 
                Preferences.Get("AccessWOPWeighingScales", true))
            {
                ret.Add(new MenuItem()
                {
                    Text = "Weighing Scales Settings",
                    Command = WeighingScalesCommand
                });
            }

            ret.Add(new MenuItem()
            {
                Text = "NFC Setup",
                Command = NFCSetupCommand
            });

            ret.Add(new MenuItem()
            {
                Text = "Check For App Updates",
                Command = CheckForAppUpdatesCommand
            });

            return Task.FromResult<IEnumerable<MenuItem>>(ret);
        }

        public override string LoadingMessage => "";

        /// <summary>
        /// Passes the tap on to the chosen item's own command; an item with no command does
        /// nothing.
        /// </summary>
        public override ICommand ItemSelectedCommand => 
            new Command((item) =>
                (item as MenuItem).Command?.Execute(null));

        public ICommand RefreshDataCommand => new Command( async() => 
        {
            // The shared flag stops a second refresh from starting while one is still running.
            if (AppDataCoordinator.IsUpdateCacheRunning)
                return;

            AppDataCoordinator.IsUpdateCacheRunning = true;
            try
            {
                await AppDataCoordinator.UpdateCache();
                await AppDataCoordinator.UpdateWarehouseItemsCache();
            }
            finally
            {
                // Cleared in finally so that an exception thrown by either update does not leave
                // refreshing blocked.
                AppDataCoordinator.IsUpdateCacheRunning = false;
            }

            // Each collected error gets its own alert, for example "Refresh Errors 2 of 3", and
            // the page stays open; it closes only after a refresh with no errors.
            if (AppDataCoordinator.TaskFaultedErrors.Count > 0)
            {
                int i = 0;
                foreach (var s in AppDataCoordinator.TaskFaultedErrors)
                {
                    i++;
                    RequestAlert($"Refresh Errors {i:0} of {AppDataCoordinator.TaskFaultedErrors.Count:0}", 
                        s, "OK", WMSoundPlayer.Sounds.Attention);
                }
                return;
            }

            await PopAsync();
        });

        public ICommand PrintServiceStatusCommand => new Command(async () => await PushAsync(new PrintServiceStatus()));
        public ICommand BarcodeSearchCommand => new Command(async () => await PushAsync(new BarcodeSearch()));
        public ICommand SetDefaultPrintersDataCommand => new Command(async () => await PushAsync(new SetDefaultPrinters()));
        public ICommand BluetoothDeviceListCommand => new Command(async () => await PushAsync(new BluetoothDevices()));
        public ICommand WeighingScalesCommand => new Command(async () => await PushAsync(new WeighingScaleSettings()));
        public ICommand DisplaySettingsCommand => new Command(async () => await PushAsync(new DisplaySettings()));
        public ICommand NFCSetupCommand => new Command(async () => await PushAsync(new NFCSetup()));
        public ICommand CheckForAppUpdatesCommand => new Command(async () =>
        {
            // Turning App Center Distribute off and back on makes it run its update check again.
            await Distribute.SetEnabledAsync(false);
            await Distribute.SetEnabledAsync(true);
        });
        public ICommand ChangePickingZoneCommand => new Command(async () => await PushAsync(new VanPicker("Change Picking Zone")));

        public ICommand LogOutCommand {
            get {
                try {
                    // A new command is created on each read of this property, like the other
                    // command properties here.
                    return new Command(async () =>
                    {
                        if (await RequestYesNo("Confirm Log Out", "Are you sure you want to log out?"))
                        {
                            AppContainer.Container.Resolve<LoginCoordinator>().LogOut();
                            // Putting the login page in front of the current root means
                            // PopToRootAsync lands on it, which removes every page of the
                            // logged-in session from the stack.
                            InsertPageBefore(new LoginPage(), NavigationStack[0]);
                            await PopToRootAsync();
                        }
                    });
                }
                catch (Exception e) {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                    return null;
                }
            } 
        }
        public ICommand BackCommand => new Command(async () => await PopAsync());
    }
}
