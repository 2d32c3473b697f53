// Stands in for Microsoft.AppCenter.Distribute: there is no release to offer, so ReleaseAvailable is never called.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Distribute
{
    public delegate bool ReleaseAvailableCallback(ReleaseDetails releaseDetails);

    public enum UpdateAction { Update, Postpone }

    public class ReleaseDetails
    {
        public string Version { get; set; }
        public string ShortVersion { get; set; }
        public string ReleaseNotes { get; set; }
        public Uri ReleaseNotesUrl { get; set; }
        public bool MandatoryUpdate { get; set; }
    }

    public static class Distribute
    {
        public static ReleaseAvailableCallback ReleaseAvailable { get; set; }

        public static bool IsEnabled { get; private set; } = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            IsEnabled = enabled;
            return Task.CompletedTask;
        }

        public static UpdateAction? LastUpdateAction { get; private set; }

        /// <summary>
        /// This only records the action; the real Distribute service starts the download or
        /// postpones the update.
        /// </summary>
        public static void NotifyUpdateAction(UpdateAction updateAction) => LastUpdateAction = updateAction;
    }
}
