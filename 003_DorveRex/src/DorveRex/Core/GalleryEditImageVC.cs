/*
 * Drives adding, editing and deleting one gallery photo through a GalleryEditImageVM built for a
 * single profile. The constructor subscribes to the model's events, and each one either passes
 * straight out through a matching public event or ends the edit by dismissing the current page.
 * OpenImageEditView shows the edit page, which the virtual CreatePage supplies. AddNewPhoto and
 * EditPhoto are the entry points callers use to start work.
 */
using JaltaLin.Contracts;
using Cyvimex;
using System;
using Cyvimex.Core;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
	public class GalleryEditImageVC
	{
		public EventHandler<ImageSrcVM> AddNewPhotoCompleted;
		public EventHandler<ImageSrcVM> EditPhotoCompleted;
		public EventHandler<ImageSrcVM> EditPhotoDeleteCompleted;
		public EventHandler<bool> CameraStateChanged;
		public EventHandler<bool> GalleryStateChanged;
		public EventHandler ImageSelectionCancelled;

		protected IViewLoader viewLoader;
		private GalleryEditImageVM model;

		public GalleryEditImageVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
		{
			this.viewLoader = viewLoader;

			model = new GalleryEditImageVM(dbService);
			model.EditGalleryPhoto += OpenImageEditView;
			model.CancelEditPhoto += FinishEdit;
			model.NewPhotoAdded += NewPhotoAdded;
			model.EditedPhotoSaved += EditedPhotoSaved;
			model.ShowInfoDialog += ShowInfoDialog;
			model.DeletedEditedPhoto += PhotoDeleted;
			// Availability and cancel events are re-raised with the model's sender, so owners see
			// the model as the source.
			model.CameraAvailabilityChanged += (s, e) => CameraStateChanged?.Invoke(s, e);
			model.GalleryAvailabilityChanged += (s, e) => GalleryStateChanged?.Invoke(s, e);
			model.ImageSelectionCancelled += (s, e) => ImageSelectionCancelled?.Invoke(s, e);
		}

		void PhotoDeleted(object sender, ImageSrcVM e)
		{
			EditPhotoDeleteCompleted?.Invoke(sender, e);
			// Passing false dismisses the page directly, without a confirmation dialog.
			FinishEdit(sender, false);
		}

		void EditedPhotoSaved(object sender, ImageSrcVM e)
		{
			EditPhotoCompleted?.Invoke(sender, e);
			FinishEdit(sender, false);
		}

		void NewPhotoAdded(object sender, ImageSrcVM image)
		{
			// This event passes the controller itself as sender, unlike the other completion
			// events.
			AddNewPhotoCompleted?.Invoke(this, image);
			FinishEdit(sender, false);
		}

		void OpenImageEditView(object sender, ImageSrcVM image)
		{
			// While a navigation is already in progress the request is dropped, which stops a
			// second edit page from being pushed.
			if (viewLoader.Navigating)
				return;

			var page = CreatePage();
			viewLoader.BindModel(page, image);

			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.NavigateTo(page));
		}

		/// <summary>
		/// Subclasses can override this to supply a different edit page for the same bound image.
		/// </summary>
		protected virtual object CreatePage()
		{
			return viewLoader.CreateEditGalleryPhotoPage();
		}

		/// <summary>
		/// The callers in this class pass false, and CancelEditPhoto supplies its own flag. With
		/// true, the page closes only after the user confirms, and only then is the edited image's
		/// Source cleared.
		/// </summary>
		private void FinishEdit(object sender, bool modified)
		{
			if (viewLoader.Navigating)
				return;

			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				if(modified)
				{
					viewLoader.DissmisCurrentPageWithConfirm().ContinueWith(t =>
					{
						if(t.Result == true)
						{
							if (model.EditedImage != null)
							{
								model.EditedImage.Source = null;
							}
						}
					});
				}
				else
				{
					viewLoader.DissmisCurrentPage();
				}
			});
		}
	
		public void AddNewPhoto(QuickAddActionType quickAddAction)
		{
			// Action types other than the two photo actions do nothing. The started tasks are not
			// awaited, so their results arrive through the model's events.
			if (quickAddAction == QuickAddActionType.AddCameraPhoto)
			{
				model.TakePhoto().ConfigureAwait(false);
			}
			else if (quickAddAction == QuickAddActionType.AddGalleryPhoto)
			{
				model.SelectImage().ConfigureAwait(false);
			}
		}

		public void EditPhoto(ImageSrcVM image)
		{
			model.EditImage(image);
		}

		private void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
		{
			// A cancel text chooses a two-button confirm dialog, and OkAction runs only on a true
			// result. Without one, a single-button alert is shown.
			if (!string.IsNullOrWhiteSpace(e.CancelText))
			{
				viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText).ContinueWith(t =>
				{
					if (t.Result == true && e.OkAction != null)
					{
						e.OkAction.Invoke();
					}
				});
			}
			else
			{
				viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
			}
		}
	}
}
