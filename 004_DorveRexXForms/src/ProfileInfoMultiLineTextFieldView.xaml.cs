/*
 * Keeps a multi-line editor and a two-way bound string in step: typing sets SelectedValue and
 * marks Modified, and a SelectedValue set through a binding is written into the editor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileInfoMultiLineTextFieldView : Grid
	{
		/// <summary>
		/// Two-way, so a bound view model can read this flag and also reset it.
		/// </summary>
		public static BindableProperty ModifiedProperty = BindableProperty.Create("Modified", typeof(bool), typeof(ProfileInfoMultiLineTextFieldView), false, BindingMode.TwoWay);
		public static BindableProperty SelectedValueProperty = BindableProperty.Create("SelectedValue", typeof(string), typeof(ProfileInfoMultiLineTextFieldView), null, BindingMode.TwoWay, null,
				new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => OnValueChanged(bindable, (string)oldValue, (string)newValue)));

		public string SelectedValue
		{
			get { return (string)GetValue(SelectedValueProperty); }
			set { SetValue(SelectedValueProperty, value); }
		}

		public bool Modified
		{
			get { return (bool)GetValue(ModifiedProperty); }
			set { SetValue(ModifiedProperty, value); }
		}

		public ProfileInfoMultiLineTextFieldView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Typed text reaches SelectedValue only once this handler is attached.
			editorView.TextChanged += OnTextChanged;
		}

		void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Only events raised by a StyledEditor update the value.
			if (sender is StyledEditor)
			{
				Modified = true;
				SelectedValue = e.NewTextValue;
			}
		}

		static void OnValueChanged(BindableObject bindable, string oldValue, string newValue)
		{
			// Runs after typing too, writing back the text the editor already holds.
			if (bindable is ProfileInfoMultiLineTextFieldView myControl)
				myControl.editorView.Text = newValue;
		}
	}
}
