/*
 * Builds a page whose seven day controls from the XAML get their DefaultText set to the current
 * culture's full weekday names, right after the components are created.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PresenceNewEntryPage : ContentPage
    {
        public PresenceNewEntryPage()
        {
            // This must run first, because it creates the named controls that the lines below
            // assign to.
            InitializeComponent();

            // GetDayName follows the current culture and is read once, at construction. For
            // example, DayOfWeek.Monday gives "Monday" under English and "lundi" under French.
            Monday.DefaultText = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Monday);
            Tuesday.DefaultText = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Tuesday);
            Wednesday.DefaultText = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Wednesday);
            Thursday.DefaultText = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Thursday);
            Friday.DefaultText = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Friday);
            Saturday.DefaultText = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Saturday);
            Sunday.DefaultText = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Sunday);

        }
    }
}
