/*
 * Pushes each new value of the bindable Title property into the TitleLabel from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomPageTitleView : ContentView
	{
		/// <summary>
		/// The default is null and the callback runs only when the value changes, so the label
		/// keeps its XAML text until Title is first set.
		/// </summary>
		public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomPageTitleView), null,
                                                                                propertyChanged: (bindable, oldValue, newValue) => OnTitleChanged(bindable, (string)oldValue, (string)newValue));
        public string Title

        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        static void OnTitleChanged(BindableObject bindable, string oldValue, string newValue)
                {
                    // Objects of any other type are ignored.
                    if (bindable is CustomPageTitleView customPageTitleView)
                    {
                        customPageTitleView.TitleLabel.Text = newValue;
                    }
                }

                public CustomPageTitleView ()
		{
			// Builds the XAML tree, including the TitleLabel that OnTitleChanged writes to.
			InitializeComponent ();
		}
	}
}
