/*
 * A Xamarin.Forms settings page that fills a grid with one row per item of the bound view model's
 * UserProfileNames collection, which it finds by reflection. It rebuilds the grid when the binding
 * context is set and whenever that property changes. Each row's four cells bind to the item
 * itself: user name link, fixed text, profile name with worksite, and change link. The back button
 * is routed to the view model's CancelAndCloseCommand when one exists.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core.ViewModels;
using DorveRex.Core;

namespace DorveRex.XForms {
	[XamlFilePath("ScreenViews\\Common\\SettingsPage.xaml")]
	public partial class SettingsPage : NotifyContentPage {
		public SettingsPage () {
			InitializeComponent ();

			// On iOS the page uses the application's resource dictionary.
			if (Device.RuntimePlatform == Device.iOS) {
				Resources = Application.Current.Resources;

			}
			// Runs on each binding context change: it subscribes to property changes and builds
			// the grid at once, so the grid shows the current list without waiting for an event.
			BindingContextChanged += delegate {
				if (this.BindingContext == null)
					return;
				var notify = BindingContext as INotifyPropertyChanged;
				if (notify != null) {
					notify.PropertyChanged += (sender, ev) => {
						if (ev.PropertyName == "UserProfileNames") {
							UserProfileNamesChanged();
						}
					};
				}
				UserProfileNamesChanged();
			};
			NavigationPage.SetBackButtonTitle(this, null);
		}

		private void UserProfileNamesChanged () {
			// Because the property is looked up by name, any view model exposing it works; if it
			// is absent or null, the grid is left unchanged.
			if (BindingContext != null && BindingContext.GetType ().GetRuntimeProperty ("UserProfileNames") != null) {
				PropertyInfo property = BindingContext.GetType ().GetRuntimeProperty ("UserProfileNames");
				IEnumerable profileNames = (IEnumerable)property.GetValue (BindingContext);
				if (profileNames != null) {
					// The rebuild is posted to the main thread, where UI elements are changed.
					Device.BeginInvokeOnMainThread (() => {
						int height = 40;

						int rowIndex = 0;
						// Clearing children and rows first makes each rebuild replace the grid, so
						// three items give rows 0 to 2, each 40 units tall.
						KnownAsGrid.Children.Clear ();
						KnownAsGrid.RowDefinitions.Clear ();
						foreach (object p in profileNames) {
							KnownAsGrid.RowDefinitions.Add (new RowDefinition () { Height = new GridLength (height) });

							LinkLabel label = new LinkLabel () { LineBreakMode = LineBreakMode.WordWrap };
							label.BindingContext = p;
							label.SetBinding (Label.TextProperty, "UserName");
							label.SetBinding (LinkLabel.TappedCommandProperty, "ShowEditCarerPageCommand");
							Grid.SetRow (label, rowIndex);
							Grid.SetColumn (label, 0);
							KnownAsGrid.Children.Add (label);

							Label label1 = new Label () { Text = AppResources.to, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center };
							Grid.SetRow (label1, rowIndex);
							Grid.SetColumn (label1, 1);
							KnownAsGrid.Children.Add (label1);

							Label label2 = new Label () { LineBreakMode = LineBreakMode.WordWrap };
							label2.BindingContext = p;
							label2.SetBinding (Label.TextProperty, "ProfileNameWithWorksite");
							Grid.SetRow (label2, rowIndex);
							Grid.SetColumn (label2, 2);
							KnownAsGrid.Children.Add (label2);

							LinkLabel linkLabel = new LinkLabel () { Text = AppResources.change };
							Grid.SetRow (linkLabel, rowIndex);
							Grid.SetColumn (linkLabel, 3);
							KnownAsGrid.Children.Add (linkLabel);
							linkLabel.BindingContext = p;
							linkLabel.SetBinding (LinkLabel.TappedCommandProperty, "EditUserCommand");

							rowIndex++;
						}
					});
				}
			}
		}

		protected override bool OnBackButtonPressed () {
			if (BindingContext != null && BindingContext.GetType ().GetRuntimeProperty ("CancelAndCloseCommand") != null) {
				PropertyInfo property = BindingContext.GetType ().GetRuntimeProperty ("CancelAndCloseCommand");
				ICommand command = (ICommand)property.GetValue (BindingContext);
				if (command != null && command.CanExecute (null)) {
					command.Execute (null);

				}
				// When the view model has this property, the back press is consumed even if the
				// command is null or cannot execute.
				return true;
			}
			return base.OnBackButtonPressed ();
		}
	}
}
