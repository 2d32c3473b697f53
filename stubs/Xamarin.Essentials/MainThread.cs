// Stands in for Xamarin.Essentials.MainThread: runs on the Xamarin.Forms main-thread queue.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action(); else Device.BeginInvokeOnMainThread(action);
        }
    }
}
