/*
 * Turns nullable integer colour values from a profile view model into platform colour objects or
 * hex names. A missing value falls back to a fixed default colour or to the default resource name.
 */
using System;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    public static class ColourHelper
    {
        /// <summary>
        /// Adds 0xff000000 to set the alpha byte to fully opaque, because the int carries only the
        /// RGB part; e.g. 0x3366CC becomes 0xFF3366CC.
        /// </summary>
        public static object GetColourOrDefault(this int? color) =>
            color.HasValue ? Drawing.GlobalInstance.ColorFromUint((uint)0xff000000 + (uint)color.Value) : Drawing.GlobalInstance.ColorDefaultCyvimexBlue;

        /// <summary>
        /// Formats lowercase hex without zero padding, then upper-cases the whole string; e.g.
        /// 0x3366cc gives "#3366CC" and 0x00ff00 gives "#FF00".
        /// </summary>
        public static string GetColourNameOrDefault(this int? color) =>
            color.HasValue ? $"#{color.Value:x}".ToUpper() : AppResources.Default;


        public static object GetColourForDay(ProfileVM profileViewModel, DayOfWeek dayOfWeek)
        {
            if (profileViewModel != null)
            {
                switch (dayOfWeek)
                {
                    case DayOfWeek.Monday:
                        return profileViewModel.WeekdayColour_Monday.GetColourOrDefault();
                    case DayOfWeek.Tuesday:
                        return profileViewModel.WeekdayColour_Tuesday.GetColourOrDefault();
                    case DayOfWeek.Wednesday:
                        return profileViewModel.WeekdayColour_Wednesday.GetColourOrDefault();
                    case DayOfWeek.Thursday:
                        return profileViewModel.WeekdayColour_Thursday.GetColourOrDefault();
                    case DayOfWeek.Friday:
                        return profileViewModel.WeekdayColour_Friday.GetColourOrDefault();
                    case DayOfWeek.Saturday:
                        return profileViewModel.WeekdayColour_Saturday.GetColourOrDefault();
                    case DayOfWeek.Sunday:
                        return profileViewModel.WeekdayColour_Sunday.GetColourOrDefault();
                }
            }
            // A null view model, or a day value outside the seven cases, falls through to the
            // default colour.
            return Drawing.GlobalInstance.ColorDefaultCyvimexBlue;
        }
    }
}
