/*
 * Declares five bindable boolean properties on the quick-add view, each defaulting to true, so
 * they can be set through bindings and styles. Every property registers a change callback that
 * casts the boxed old and new values to bool and passes them, with the owning view, to a matching
 * static handler.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class QuickAddActionView : ContentView
    {
        /// <summary>
        /// The callback runs only when the stored value actually changes, so a view left at the
        /// default true never triggers it.
        /// </summary>
        public static readonly BindableProperty AddEventVisibleProperty = BindableProperty.Create("AddEventVisible", typeof(bool), typeof(QuickAddActionView), true, propertyChanged:(bindable, oldValue, newValue) =>
		{
            // These casts cannot fail, because the property type is bool and Xamarin.Forms rejects
            // values of other types before the callback runs.
            OnAddEventVisiblePropertyChanged(bindable, (bool)oldValue, (bool)newValue);
		});
        public static readonly BindableProperty AddNoteVisibleProperty = BindableProperty.Create("AddNoteVisible", typeof(bool), typeof(QuickAddActionView), true, propertyChanged:(bindable, oldValue, newValue) =>
		{
            OnAddNoteVisiblePropertyChanged(bindable, (bool)oldValue, (bool)newValue);
		});
        public static readonly BindableProperty AddPhotoVisibleProperty = BindableProperty.Create("AddPhotoVisible", typeof(bool), typeof(QuickAddActionView), true, propertyChanged:(bindable, oldValue, newValue) =>
		{
            OnAddPhotoVisiblePropertyChanged(bindable, (bool)oldValue, (bool)newValue);
		});
        public static readonly BindableProperty AddCarerVisibleProperty = BindableProperty.Create("AddCarerVisible", typeof(bool), typeof(QuickAddActionView), true, propertyChanged:(bindable, oldValue, newValue) =>
		{
            OnAddCarerVisiblePropertyChanged(bindable, (bool)oldValue, (bool)newValue);
		});
        public static readonly BindableProperty AddCommLogVisibleProperty = BindableProperty.Create("AddCommLogVisible", typeof(bool), typeof(QuickAddActionView), true, propertyChanged:(bindable, oldValue, newValue) =>
		{
            OnAddCommLogVisiblePropertyChanged(bindable, (bool)oldValue, (bool)newValue);
		});
    }
}
