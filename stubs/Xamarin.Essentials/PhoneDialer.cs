// Stand-in for Xamarin.Essentials PhoneDialer: writes the number it would dial to Trace.
using System;
using System.Diagnostics;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Trace.WriteLine("PhoneDialer.Open: tel:" + number);
        }
    }
}
