/*
 * Hosts a page of profile blocks whose tapped profile is passed to the bound view model's
 * ProfileSelectedCommand, looked up by reflection.
 */
using System.Reflection;
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public partial class ShareMediaChooseProfilePage : ContentPage
	{
		public ShareMediaChooseProfilePage()
		{
			InitializeComponent();

			// On iOS the page takes the application's resource dictionary in place of its own.
			if (Device.RuntimePlatform == Device.iOS)
			{
				//https://forums.xamarin.com/discussion/24681/page-style-with-appthemeattributes-causes-crash-when-used-with-application-themeattributes
				Resources = Application.Current.Resources;
			}
		}

		public void addProfilesListBlock(object block)
		{
			// Throws InvalidCastException unless block is a View.
			ProfilesListCompactRoot.Children.Add((View)block);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Refreshes the view model each time the page appears.
			if (BindingContext is IModelRefresher vm)
			{
				vm.RefreshModel();
			}
		}
		public void OnProfileTapped(object sender, ItemTappedEventArgs e)
		{
			var vm = BindingContext;
			if (vm != null)
			{
				// If the view model has no such property, the tap runs nothing.
				var _cmd = vm.GetType()?.GetRuntimeProperty("ProfileSelectedCommand");

				if (_cmd != null)
				{
					System.Windows.Input.ICommand command = (System.Windows.Input.ICommand)_cmd.GetValue(vm);

					if (command.CanExecute(e.Item))
					{
						command.Execute(e.Item);
					}
				}
			}
			// Clears the highlight after every tap, whether or not a command ran.
			ProfList.SelectedItem = null;
		}
	}
}
