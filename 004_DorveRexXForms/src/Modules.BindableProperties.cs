/*
 * Declares a bindable boolean IncludeUsers on Modules, passing each change to
 * OnIncludeUsersChanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;
using DorveRex.Core.ViewModels;

namespace DorveRex.XForms
{
    public partial class Modules : ScrollView
    {
        /// <summary>
        /// Defaults to false and binds one way; the lambda casts both values to bool for the
        /// handler.
        /// </summary>
        public static BindableProperty IncludeUsersProperty = BindableProperty.Create("IncludeUsers", typeof(bool), typeof(Modules), false, BindingMode.OneWay, null,
            (bindable, oldValue, newValue) => OnIncludeUsersChanged(bindable, (bool)oldValue, (bool)newValue));
    }
}
