using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Client.Core;
using DorveRex.Core;
using DorveRex.Core.ScheduleMonitoring.ViewModels;
using DorveRex.Core.ViewModels;
using DorveRex.XForms.Converters;
using DorveRex.XForms.Localization;

namespace DorveRex.XForms
{
    public partial class Modules : ScrollView
    {
        /// <summary>
        /// Defaults to false and flows one way from source to this view; every change goes to
        /// OnIncludeUsersChanged with the old and new values cast to bool.
        /// </summary>
        public static BindableProperty IncludeUsersProperty = BindableProperty.Create("IncludeUsers", typeof(bool), typeof(Modules), false, BindingMode.OneWay, null,
            (bindable, oldValue, newValue) => OnIncludeUsersChanged(bindable, (bool)oldValue, (bool)newValue));
    }
}
