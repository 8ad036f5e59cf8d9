/*
 * A grid row that shows a name label, a value label and a check image, driven by three bindable
 * properties. Each property's change callback casts the owner to RowItem and copies the new value
 * into the labels. The check image appears only while the value is null or empty. A handler on the
 * control's own PropertyChanged reacts to IsEnabled: it dims both labels, swaps the value text to
 * and from "N/A", and ties the image's visibility to the enabled state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RowItem : Grid
	{
		public RowItem ()
		{
			InitializeComponent ();
			
			// The checkmark is loaded as an embedded resource from the assembly, not from a
			// platform image folder.
			CheckedImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.Checked.png");

			// IsEnabled is inherited rather than declared here, so listening to the control's own
			// PropertyChanged is how this class hears about it.
			this.PropertyChanged += RowItem_PropertyChanged;
		}
		void RowItem_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == RowItem.IsEnabledProperty.PropertyName)
			{
				ItemLabel.Opacity = this.IsEnabled ? 1 : 0.5;
				ItemValueLabel.Opacity = this.IsEnabled ? 1 : 0.5;
				// Only the "N/A" placeholder is cleared, and ItemValue is not re-read, so the
				// label stays empty until ItemValue changes again.
				if (this.IsEnabled == true && ItemValueLabel.Text == "N/A") {
					ItemValueLabel.Text = ""; 
				} 
				if (this.IsEnabled == false) {
					ItemValueLabel.Text = "N/A"; 
				} 
				// This ignores the value's emptiness, so a re-enabled row with a value still shows
				// the check image.
				CheckedImage.IsVisible = this.IsEnabled;
			}
		}
		/// <summary>
		/// The default is null and both callback values are cast to string.
		/// </summary>
		public static BindableProperty ItemNameProperty = BindableProperty.Create(
			propertyName: "ItemName",
			returnType: typeof(string),
			declaringType: typeof(RowItem),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				RowItem.OnItemNameChanged (bindable, (string)oldValue, (string)newValue);
			}
		);
		public static BindableProperty ItemValueProperty = BindableProperty.Create(
			propertyName: "ItemValue",
			returnType: typeof(string),
			declaringType: typeof(RowItem),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				RowItem.OnItemValueChanged (bindable, (string)oldValue, (string)newValue);
			}
		);
		/// <summary>
		/// The default is false and the binding mode is two-way.
		/// </summary>
		public static BindableProperty IsBoldProperty = BindableProperty.Create(
			propertyName: "IsBold",
			returnType: typeof(bool),
			declaringType: typeof(RowItem),
			defaultValue: false,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				RowItem.OnIsBoldChanged (bindable, (bool)oldValue, (bool)newValue);
			}
		);
		public string ItemName
		{
			get { return (string)GetValue(ItemNameProperty); }
			set { SetValue(ItemNameProperty, value); }
		}
		public string ItemValue
		{
			get { return (string)GetValue(ItemValueProperty); }
			set { SetValue(ItemValueProperty, value); }
		}
		public bool IsBold
		{
			get { return (bool)GetValue(IsBoldProperty); }
			set { SetValue(IsBoldProperty, value); }
		}
		static void OnItemValueChanged (BindableObject bindable, string oldvalue, string newvalue)
		{
            RowItem control = bindable as RowItem;
            if (control != null)
            {
                control.ItemValueLabel.Text = newvalue;
				// For example, "" or null shows the check image, while "3" hides it.
				control.CheckedImage.IsVisible = string.IsNullOrEmpty(newvalue);
            }
		}
		static void OnItemNameChanged (BindableObject bindable, string oldvalue, string newvalue)
		{
            RowItem control = bindable as RowItem;
            if (control != null)
            {
                control.ItemLabel.Text = newvalue;
            }
		}
		/// <summary>
		/// Both labels get the same weight, so the name and value always match.
		/// </summary>
		static void OnIsBoldChanged (BindableObject bindable, bool oldvalue, bool newvalue)
		{
            RowItem control = bindable as RowItem;
            if (control != null)
            {
                control.ItemLabel.FontAttributes = newvalue ? FontAttributes.Bold : FontAttributes.None;
                control.ItemValueLabel.FontAttributes = newvalue ? FontAttributes.Bold : FontAttributes.None;
            }
		}
	}
}
