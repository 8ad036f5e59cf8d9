// Stand-in for Xamarin.Essentials MainThread: hands the work on to Xamarin.Forms' main-thread dispatch.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }
}
