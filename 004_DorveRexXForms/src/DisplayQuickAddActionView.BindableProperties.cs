/*
 * Registers four two-way bindable properties on the view: three flags that default to false and a
 * view type that defaults to SelectOption. Each property's change callback casts the old and new
 * values to the registered return type and passes them, with the bindable object, to its matching
 * static On...Changed handler.
 */
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class DisplayQuickAddActionView
    {
        /// <summary>
        /// Two-way default mode pushes changes made in the view back to a binding source that sets
        /// no mode; the bool casts hold because the property accepts only bool values.
        /// </summary>
        public static BindableProperty CommLogEnabledProperty = BindableProperty.Create(propertyName: "CommLogEnabled",
            returnType: typeof(bool),
            declaringType: typeof(DisplayQuickAddActionView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => OnCommLogEnabledChanged(bindable, (bool) oldValue, (bool) newValue));

        /// <summary>
        /// The callback runs only when the value changes, so binding SelectOption on a new view
        /// calls no handler.
        /// </summary>
        public static BindableProperty ViewTypeProperty = BindableProperty.Create(propertyName: "ViewType",
            returnType: typeof(DisplayQuickAddViewType),
            declaringType: typeof(DisplayQuickAddActionView),
            defaultValue: DisplayQuickAddViewType.SelectOption,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => { OnViewTypeChanged(bindable, (DisplayQuickAddViewType) oldValue, (DisplayQuickAddViewType) newValue);});

        public static BindableProperty IncludeUsersProperty = BindableProperty.Create(propertyName: "IncludeUsers",
            returnType: typeof(bool),
            declaringType: typeof(DisplayQuickAddActionView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => { OnIncludeUsersChanged(bindable, (bool) oldValue, (bool) newValue);});

        /// <summary>
        /// PhotoEnabled starts false, so its handler first runs when the flag becomes true.
        /// </summary>
        public static BindableProperty PhotoEnabledProperty = BindableProperty.Create(propertyName: "PhotoEnabled",
            returnType: typeof(bool),
            declaringType: typeof(DisplayQuickAddActionView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => OnPhotoEnabledChanged(bindable, (bool) oldValue, (bool) newValue));
    }
}
