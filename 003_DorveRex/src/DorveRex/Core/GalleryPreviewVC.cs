/*
 * Builds the photo gallery preview screen for one profile and passes the bound page to the
 * loadScreen callback. InitializeScreen creates the model and must run before anything else here,
 * because every handler reads model and profile. Cancel goes through two commands guarded by
 * goingBack, goingBackFromInfoScreen and infoScreenVisible, so one cancel closes either the info
 * screen or the base page, once. Adding and editing photos create a GalleryEditImageVC for a
 * single profile and send its results back through callbacks the model provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvimex;
using static DorveRex.Core.Dependentor;
using Xamarin.Essentials;

namespace DorveRex.Core
{
	public class GalleryPreviewVC
	{
		Cyvimex.IViewLoader viewLoader;
		IDBMultiProfileService dbService;
		Action<object> loadScreen;
		GalleryPreviewVM model;
		Profile profile;
		/// <summary>
		/// This flag is set when cancel closes the base page and is reset only when the info screen
		/// opens, so the base page cannot be closed twice.
		/// </summary>
		bool goingBack = false;
		bool goingBackFromInfoScreen = false;
		/// <summary>
		/// Set while the info screen is showing, so that cancel is sent to the info screen instead
		/// of the base page.
		/// </summary>
		bool infoScreenVisible = false;

		public GalleryPreviewVC(Action<object> loadScreen, Cyvimex.IViewLoader viewLoader, IDBMultiProfileService dbService)
		{
			this.dbService = dbService;
			this.loadScreen = loadScreen;
			this.viewLoader = viewLoader;
		}

		public void InitializeScreen(Profile profile, QuickAddActionType? quickAddAction = null)
		{
			this.profile = profile;
			model = new GalleryPreviewVM(dbService, profile, quickAddAction);
			model.EditGalleryPhoto += EditGalleryPhoto;
			model.ShowInfoDialog += ShowInfoDialog;
			model.InfoScreen += Model_ShowInfoScreen;
			// Cancel closes the info screen when it is visible, and the base page otherwise. The
			// guard checks Navigating before setting goingBack, so a cancel pressed during a
			// navigation can be retried.
			model.CancelCommand = new Cyvimex.Command(p =>
			{
				if (infoScreenVisible)
				{
					model.CancelInfoScreenCommand.Execute(p);
				}
				else if (!goingBack && !viewLoader.Navigating)
				{
					goingBack = true;
					CloseCurrentPage();
					// This runs after goingBack becomes true, and canAction now returns false.
					model.CancelCommand?.CanActionInvalid();
				}
			},canAction: p => !goingBack);
			//Info screen model cancel commad (different from the base screen, if the info screen is visible and cancel is triggered)
			model.CancelInfoScreenCommand = new Cyvimex.Command(p =>
			{
				if (!goingBackFromInfoScreen && !viewLoader.Navigating)
				{
					goingBackFromInfoScreen = true;
					infoScreenVisible = false;
					CloseCurrentPage();
					model.CancelInfoScreenCommand?.CanActionInvalid();
				}
			}, canAction: p => !goingBackFromInfoScreen);
			model.ToolbarMoreSelected += Model_ToolbarMoreSelected;
			model.AddPhotoSelected += AddPhotoSelected;
			model.AddPGalleryPhotoSelected += AddGalleryPhotoSelected;

			// The page is created first, the model is initialized, and only then is the page bound
			// and passed to loadScreen.
			var vc = viewLoader.CreateProfileGalleryPreview();

			model.Initialize();
			viewLoader.BindModel(vc, model);

			loadScreen(vc);
		}

		async void Model_ToolbarMoreSelected(object sender, ShowInfoDialogEventArgs e)
		{
			// Without modify permission the menu appears only on a large screen. Such a screen
			// then gets a menu without the delete option.
			if (!model.HasModifyPermission && Configuration.Current.CurrentScreenSize != Configuration.ScreenSize.LargeScreen)
				return;

			var menuItems = new List<string>();
			var menuActions = new Dictionary<string, EventHandler>();
			// Delete all appears only when the user has modify permission, there is at least one
			// image, and no image is read-only.
			if (model.HasModifyPermission && model.Images is { } && model.Images.Any() && 
			    !model.Images.Any(img => img.Readonly))
			{
				menuItems.Add(AppResources.DeleteAllPhotos);
			}
			// The device-user session gets just About and stop-using-display-profile. Other users
			// get the full navigation menu. menuItems sets the display order, and menuActions maps
			// each label to its handler.
			if (!((IDBUserService)dbService).UsingDeviceUser)
			{
				menuItems.Add(AppResources.ProfilesHome);
				menuItems.Add(AppResources.MyDetails);
				menuItems.Add(AppResources.About);
				menuItems.Add(AppResources.Logout);
				menuItems.Add(AppResources.SwitchUser);

				menuActions.Add(AppResources.MyDetails, SettingsSelected);
				menuActions.Add(AppResources.ProfilesHome, ProfilesHomeSelected);
				menuActions.Add(AppResources.About, AboutSelected);
				menuActions.Add(AppResources.Logout, LogoutSelected);
				menuActions.Add(AppResources.SwitchUser, SwitchUserSelected);
			}
			else
			{
				menuItems.Add(AppResources.About);
				menuItems.Add(AppResources.StopUsingDisplayProfile);

				menuActions.Add(AppResources.StopUsingDisplayProfile, async (object o, EventArgs x) =>
				{
					if (viewLoader.Navigating)
						return;
				    await ApplicationController.Instance.LogoutDeviceUser(dbService, false, false);
				});
				menuActions.Add(AppResources.About, AboutSelected);
			}

			// A choice missing from menuActions, such as the cancel label or null, matches no
			// branch and does nothing.
			var choice = await viewLoader.ShowActionSheetDialog(AppResources.SelectAnAction, AppResources.Cancel, null, menuItems.ToArray());

			if (choice == AppResources.DeleteAllPhotos)
			{
				// Delete all confirms using the title, message and button texts carried in the
				// event arguments, then runs their OkAction.
				var dialog = viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText);
				await dialog;
				if (dialog.Result && e.OkAction is { })
				{
					e.OkAction.Invoke();
				}
			}
			else if (!string.IsNullOrEmpty(choice) && menuActions.TryGetValue(choice, out EventHandler menuEvt))
			{
				menuEvt.Invoke(sender, e);
			}
		}

		void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
		{
			// This matches the other dialog helper, except that OkAction is marshalled onto the
			// main thread after confirmation.
			if (!String.IsNullOrWhiteSpace(e.CancelText))
			{
				viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText).ContinueWith(t =>
				{
					if (t.Result && e.OkAction is {})
					{
						Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
						{
							e.OkAction.Invoke();
						});
					}
				});
			}
			else
			{
				viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
			}
		}

		/// <summary>
		/// Returns null until InitializeScreen has run.
		/// </summary>
		public IModelRefresher GetModel()
		{
			return model;
		}

		// Function to display the informational dialog for all the photo gallery.
		void Model_ShowInfoScreen(object sender, EventArgs e)
		{
			// Opening the info screen re-arms both cancel commands, so the info screen and later
			// the base page can each be closed once.
			goingBack = false;
			goingBackFromInfoScreen = false;
			model?.CancelCommand?.CanActionInvalid();
			model?.CancelInfoScreenCommand?.CanActionInvalid();
			infoScreenVisible = true;

			var screen = viewLoader.CreateGalleryInfoView();
			// The info view is wrapped in a page and bound to the same model as the base screen,
			// so both share state.
			var envelope = viewLoader.EnvelopeViewInPage(screen, false);
			viewLoader.BindModel(envelope, model);
			viewLoader.NavigateTo(envelope);
    
			if (model != null)
			{
				model.PageTitle = AppResources.PhotosInformation;
			}
		}

		protected void CloseCurrentPage()
		{
			if (viewLoader.Navigating)
				return;

			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				viewLoader.DissmisCurrentPage();
			});
		}

		protected virtual void LogoutSelected(object sender, EventArgs e)
		{
			// Logout runs only after the user confirms, and it is started on the main thread.
			Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.DoYouWantToLogOut, AppResources.Logout, AppResourcesDisplay._OK, AppResources.Cancel).ContinueWith(task =>
			{
				if (task.Result)
				{
					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
					{
						ApplicationController.Instance.Logout(dbService, true, true, false).ContinueWith(t =>
						{
						});
					});
				}
			});
		}

		protected virtual void SwitchUserSelected(object sender, EventArgs e)
		{
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				// This uses the same Logout call as LogoutSelected, but with no confirmation and
				// with its third argument false.
				ApplicationController.Instance.Logout(dbService, true, false, false).ConfigureAwait(false);
			});
		}

		protected void AboutSelected(object sender, EventArgs e)
		{
			if (viewLoader.Navigating)
				return;

			var vc = new AboutCyvimexVC(viewLoader);
			vc.InitializeScreen(dbService.UserId);
		}

		protected void SettingsSelected(object sender, EventArgs e)
		{
			if (viewLoader.Navigating)
				return;

			var vc = new SettingsVC(viewLoader, dbService);
			vc.InitializeScreen();
		}

		protected void ProfilesHomeSelected(object sender, EventArgs e)
		{
			if (viewLoader.Navigating)
				return;

			// Going to the profiles home just dismisses the gallery page.
			viewLoader.DissmisCurrentPage();
		}

		private async void AddPhotoSelected(object sender, System.Action<ImageSrcVM> completeAction)
		{
			var res = viewLoader.ShowActionSheetDialog(AppResources.Photos, AppResources.Cancel, null, new[] { AppResources.AddFromCamera, AppResources.AddFromGallery });
			await res;
			// Only the camera and gallery labels act. Dismissing the sheet adds nothing.
			if (res.Result == AppResources.AddFromCamera)
			{
				AddNewPhoto(true, completeAction);
			}
			else if (res.Result == AppResources.AddFromGallery)
			{
				AddNewPhoto(false, completeAction);
			}
		}

		private void AddGalleryPhotoSelected(object sender, System.Action<ImageSrcVM> completeAction)
		{
			AddNewPhoto(false, completeAction);
		}

		private void AddNewPhoto(bool fromCamera, System.Action<ImageSrcVM> completeAction)
		{
			// If the user selects no profile, the add is aborted. Otherwise the photo is added to
			// the selected profile's default single profile, which may not be the gallery's own
			// profile.
			Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(profile, (selectedProfile) =>
			{
				if (selectedProfile == null)
					return;
				var singleProfileDbService = (dbService as IDBUserService).SelectProfile(selectedProfile.DefaultSingleProfile);
				var vc = new GalleryEditImageVC(viewLoader, singleProfileDbService);
				vc.AddNewPhotoCompleted += (s, e) =>
				{
					completeAction.Invoke(e);
				};
				vc.CameraStateChanged += (s, e) =>
				{
					// The model's camera and gallery availability follows the edit controller, so
					// the add buttons reflect it.
					model.CameraEnabled = e;
				};
				vc.GalleryStateChanged += (s, e) =>
				{
					model.GalleryEnabled = e;
				};
				vc.AddNewPhoto(fromCamera ? QuickAddActionType.AddCameraPhoto : QuickAddActionType.AddGalleryPhoto);
			});
		}

		private void EditGalleryPhoto(object sender, Tuple<ImageSrcVM, System.Action<ImageSrcVM>> tuple)
		{
			// The edit works on the profile that owns the image. Saving and deleting both report
			// through the same callback in Item2.
			var dbService = (this.dbService as IDBUserService).SelectProfile(tuple.Item1.ProfileId);
			var vc = new GalleryEditImageVC(viewLoader, dbService);
			vc.EditPhotoCompleted += (s, e) =>
			{
				tuple.Item2.Invoke(e);
			};
			vc.EditPhotoDeleteCompleted += (s, e) =>
			{
				tuple.Item2.Invoke(e);
			};
			vc.EditPhoto(tuple.Item1);
		}
	}
}
