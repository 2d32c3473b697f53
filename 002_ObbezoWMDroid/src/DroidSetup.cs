using Autofac;
using Poz1.NFCForms.Droid;
using Obbezo.WM.Classses;
using Obbezo.WM.Dependency;
using Obbezo.WM.Droid.Dependencies;
using Obbezo.WM.Models.Dependency;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SQLite;
using Obbezo.WM.Nfc;
using Obbezo.WM.SQLite;
using Xamarin.Forms;

namespace Obbezo.WM.Droid
{
    /// <summary>
    /// The app's container with the Android implementations added. The Forms code that looks these
    /// up through DependencyService gets the same instances.
    /// </summary>
    public class DroidSetup : AppSetup
    {
        protected override void RegisterInterfaces(ContainerBuilder cb)
        {
            base.RegisterInterfaces(cb);
            // The local repository is also resolved by its older name (MainActivity's setting backdoor).
            cb.RegisterType<WHM_SQLLiteRepository>().As<IAsyncLocalRepository>().As<IWHM_Repository>().SingleInstance();
            Register<ISQLite>(cb, new SQLite_Android());
            Register<IDeviceInfo>(cb, new DeviceInfo());
            Register<IVersionNo>(cb, new VersionNoService());
            Register<IBluetoothHandler>(cb, new BluetoothHandler());
            Register<IAudio>(cb, new AudioService());
            // MainActivity uses the static instance, so the settings screen refreshes that one.
            Register<ISerialPortManager>(cb, SerialPortManager.Instance);
            // MainActivity registers NfcForms before the App is created.
            cb.Register(c => DependencyService.Get<INfcForms>());
        }

        static void Register<T>(ContainerBuilder cb, T service) where T : class
        {
            DependencyService.RegisterSingleton(service);
            cb.RegisterInstance(service);
        }
    }
}
