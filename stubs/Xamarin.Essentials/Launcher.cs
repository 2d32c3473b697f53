// Stands in for Xamarin.Essentials.Launcher: there is no browser here, so each URI asked for is kept in Opened.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            lock (Opened) Opened.Add(uri);
            return Task.CompletedTask;
        }
    }
}
