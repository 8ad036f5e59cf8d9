/*
 * A Grid with a tappable title row that shows or hides a content view beneath it. Tapping the
 * background box flips IsExpanded, whose change callback runs ExpandHideContent to animate the
 * content's height and rotate the disclosure icon. Setting Content places the view and matches
 * icon and visibility to the current IsExpanded without animating.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[ContentProperty("Content")]
	public partial class SettingsExpandableLayout: Grid
	{
		public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SettingsExpandableLayout), default(string), BindingMode.TwoWay, null,
			(bindable, oldValue, newValue) =>
			{
				OnTitleChanged(bindable, (string)oldValue, (string)newValue);
			});
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}
		public static BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(SettingsExpandableLayout), false, BindingMode.TwoWay, null,
			(bindable, oldValue, newValue) =>
			{
				OnIsExpandedChanged(bindable, (bool)oldValue, (bool)newValue);
			});
		public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }

		public View Content {
			get { return LayoutContentView.Content; }
			set { if (LayoutContentView != null)
				{
					LayoutContentView.Content = value;
					if (LayoutContentView.Content != null)
					{
						ExpandIcon.Source = ImageSource.FromResource("DorveRex.XForms.Images.SettingsDisclosure.png");
						LayoutContentView.IsVisible = IsExpanded;
						// 270 degrees marks expanded and 90 collapsed, the same targets
						// ExpandHideContent rotates to.
						ExpandIcon.Rotation = (LayoutContentView.IsVisible ? 270 : 90);
						ExpandIcon.IsVisible = true;
					}
					else
						ExpandIcon.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Last positive measured height of the content, kept as the animation target once the view
		/// is hidden and reports no height.
		/// </summary>
		private double contentHeight = 0;

		public SettingsExpandableLayout()
		{
			InitializeComponent();

			var TapRecognizer = new TapGestureRecognizer
			{
				Command = new Command(() => IsExpanded = !IsExpanded)
			};
			// The tap toggles IsExpanded, so the change reaches ExpandHideContent through
			// OnIsExpandedChanged.
			BackgroundBox.GestureRecognizers.Add(TapRecognizer);
		}

		private void ExpandHideContent()
		{
			if (Content != null && LayoutContentView.Content != null)
			{
				// A hidden view can report a height of 0, so the earlier measurement is kept then.
				contentHeight = (LayoutContentView.Height > 0 ? LayoutContentView.Height : contentHeight);
				var Expand = IsExpanded;
				if(Expand)
					LayoutContentView.IsVisible = Expand;
				// Until a height has been measured, only visibility and the icon change.
				if (contentHeight > 0)
				{
					if (Expand)
						LayoutContentView.HeightRequest = 0;
					// Each frame sets HeightRequest and IsVisible, so collapsing from 120 runs 120
					// down to 0 over 350 ms with the view set hidden from the first frame.
					Animation animation = new Animation((d) => { this.LayoutContentView.HeightRequest = d; this.LayoutContentView.IsVisible = Expand; }, 
						(Expand ? 0 : contentHeight), (Expand ? contentHeight : 0));
					animation.Commit(LayoutContentView, "content", length: 350);
				}
				ExpandIcon.RotateTo((Expand ? 270 : 90), 350).ContinueWith((t) =>
				{
				});
			}
		}

		private static void OnTitleChanged(BindableObject bindable, string oldValue, string newValue)
		{
			var control = bindable as SettingsExpandableLayout;
			if (control != null)
				control.TitleLabel.Text = newValue;
		}

		private static void OnIsExpandedChanged(BindableObject bindable, bool oldValue, bool newValue)
		{
			var control = bindable as SettingsExpandableLayout;
			if (control != null)
				control.ExpandHideContent();
		}
	}
}
