using System;

namespace DorveRex.Core
{
    public static class DeviceScreenSize
    {
        /// <summary>
        /// Define the tablet size
        /// </summary>
        public static double MIN_TABLET_SCREEN_SIZE = 6.6;

        /// <summary>
        /// Method return if the device is an tablet
        /// </summary>
        public static bool isTabletDevice(double width, double height)
        {
            // Diagonal by Pythagoras, e.g. width 3 and height 4 give 5, below 6.6, so not a
            // tablet.
            var screen_size = Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
            // The bound is inclusive and the field is mutable, so any caller can change it.
            return screen_size >= MIN_TABLET_SCREEN_SIZE;
        }
    }
}
