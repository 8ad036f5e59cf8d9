/*
 * Shows an editable text field whose text stays in sync with a two-way bindable SelectedValue.
 * Values set through the binding are copied into entryField by the SelectedValue change callback.
 * Text typed into the field flows back through a TextChanged handler, which also raises the
 * Modified flag.
 */
namespace DorveRex.XForms
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ProfileInfoTextFieldView : global::Xamarin.Forms.Grid
	{
		
		
		public ProfileInfoTextFieldView()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Defaults to two-way, so text written back by the TextChanged handler reaches the bound
		/// source even when the binding declares no mode.
		/// </summary>
		public static global::Xamarin.Forms.BindableProperty SelectedValueProperty = global::Xamarin.Forms.BindableProperty.Create ("SelectedValue", typeof (string), typeof (ProfileInfoTextFieldView), default(string), defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay, propertyChanged: (global::Xamarin.Forms.BindableObject bindable, object oldValue, object newValue) => {

			OnValueChanged (bindable, (string) oldValue, (string) newValue);
		});

		public static global::Xamarin.Forms.BindableProperty ModifiedProperty = global::Xamarin.Forms.BindableProperty.Create ("Modified", typeof (bool), typeof (ProfileInfoTextFieldView), defaultValue: false, defaultBindingMode: global::Xamarin.Forms.BindingMode.TwoWay);
		public string SelectedValue
		{
			get
			{
				return (string) GetValue (SelectedValueProperty);
			}
			set
			{
				SetValue (SelectedValueProperty, value);
			}
		}
		public bool Modified
		{
			get
			{
				return (bool) GetValue (ModifiedProperty);
			}
			set
			{
				SetValue (ModifiedProperty, value);
			}
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
			// Any text change sets Modified to true, including one caused by OnValueChanged
			// copying a new SelectedValue into the field.
			entryField.TextChanged += (object sender, global::Xamarin.Forms.TextChangedEventArgs e) => {
				Modified = true;
				SelectedValue = e.NewTextValue;
			};
		}

		static void OnValueChanged (global::Xamarin.Forms.BindableObject bindable, string oldValue, string newValue)
		{
			var view = bindable as ProfileInfoTextFieldView;
			if (view != null)
			{
				view.entryField.Text = newValue;
			}
		}
	}
}
