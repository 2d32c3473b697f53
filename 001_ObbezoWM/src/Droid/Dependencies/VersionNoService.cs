/*
 * Returns the versionName of the app's own package from the package manager, read on every access.
 */
using Android.Content.PM;
using Obbezo.WM.Dependency;
using Application = Android.App.Application;

namespace Obbezo.WM.Droid.Dependencies
{
    public class VersionNoService : IVersionNo
    {
        public string Version => Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
    }
}
