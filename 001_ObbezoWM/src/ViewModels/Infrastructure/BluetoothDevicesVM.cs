/*
 * Lists Bluetooth devices from the platform IBluetoothHandler and connects the one the user picks.
 * The constructor subscribes to ScannerAttached and ScannerDetached; both reload the list. An
 * attach also saves the device name in the local "LastBTDevice" setting. Selecting a device turns
 * on the loading state and starts that device by name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class BluetoothDevicesVM: WHListVM<BluetoothDevice>
    {
        public BluetoothDevicesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            AddSubscription("ScannerAttached", async (deviceName) =>
            {
                await LoadData(false);
                // Creates or updates the single Setting keyed "LastBTDevice"; the cast assumes the
                // message payload is a string.
                await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "LastBTDevice", (setting) =>
                {
                    setting.Key = "LastBTDevice";
                    setting.Value = (string)deviceName;
                }, true);
            });

            AddSubscription("ScannerDetached", async (service) =>
            {
                await LoadData(false);
            });

        }

        /// <summary>
        /// The cast assumes the selected item is a BluetoothDevice, and IsLoading is not cleared
        /// here.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command((item) => { LoadingText = "Connecting Bluetooth Device"; IsLoading = true; DependencyService.Get<IBluetoothHandler>().Start((item as BluetoothDevice).Name); });
        public override string LoadingMessage => "Searching For Bluetooth Devices";

        protected override async Task<IEnumerable<BluetoothDevice>> LoadDataInternal()
        {
            // GetDevices runs synchronously on the calling thread; Task.FromResult only wraps its
            // result to fit the async override.
            return await Task.FromResult(DependencyService.Get<IBluetoothHandler>().GetDevices(false));
        }
      
    }
}
