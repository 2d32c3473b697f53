// Stands in for Plugin.Permissions (Android): the activity hands it the user's answers to permission requests.
using System.Collections.Generic;
using Android.Content.PM;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>The last answer for each Android permission name.</summary>
        public IDictionary<string, Permission> Results { get; } = new Dictionary<string, Permission>();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                Results[permissions[i]] = grantResults[i];
        }
    }
}
