/*
 * Opens for a single camera capture or image pick and reports the outcome through static
 * delegates. The caller supplies a request id, plus a file path for a photo, in the extras;
 * OnCreate reads them and starts either the camera or a document chooser. OnActivityResult raises
 * MediaSelected or MediaSelectionCanceled, reading a picked image into a stream, in the background
 * for Google Drive items. It then clears the screen-control media-picker flag and finishes,
 * removing the task. Errors also come through MediaSelected with Error set, and a photo result
 * carries no stream because the camera writes to the caller's path.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Acr.UserDialogs;

using DorveRex.Core;

namespace DorveRex.Droid
{
	[Activity(Label = "MediaPickerActivity", Theme = "@style/CustomThemeNoSplashNoBackground", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class MediaPickerActivity : Activity
	{
		public static readonly string REQID_BUNDLE_KEY = "ReqId";
		public static readonly string PHOTO_PATH_BUNDLE_KEY = "PhotoPath";

		/// <summary>
		/// Const so they can be case labels; also used as request codes, so each result comes back
		/// to the same branch that started it.
		/// </summary>
		public const int TAKE_PHOTO_REQ_ID = 1;
		public const int SELECT_IMG_REQ_ID = 2;

		/// <summary>
		/// Public static fields rather than events, so any code can assign or invoke them, and a
		/// handler stays until replaced.
		/// </summary>
		public static EventHandler<MediaPickerArgs> MediaSelected = null;
		public static EventHandler MediaSelectionCanceled = null;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// A non-null savedInstanceState is read instead of the extras; a missing ReqId makes
			// GetInt return 0, which falls to the default branch.
			var intent = savedInstanceState ?? Intent.Extras;
			var requestId = intent.GetInt(REQID_BUNDLE_KEY);

			switch (requestId)
			{
				case MediaPickerActivity.TAKE_PHOTO_REQ_ID:
                    {
                        var photoPath = intent.GetString(PHOTO_PATH_BUNDLE_KEY);
                        // Without a path the camera is not started; the error is reported and the
                        // activity finishes.
                        if (photoPath == null)
                        {
                            HandleError("Invalid file path", true);
                            break;
                        }

                        Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);

                        Java.IO.File photoFile = new Java.IO.File(photoPath);
                        Android.Net.Uri photoUri = (int)Build.VERSION.SdkInt < 24 ? Android.Net.Uri.FromFile(photoFile) :
                                                   AndroidX.Core.Content.FileProvider.GetUriForFile(this, Configuration.Current.DisplayOnly ? Android.App.Application.Context.Resources.GetString(Resource.String.file_provider_authority_replica) : Android.App.Application.Context.Resources.GetString(Resource.String.file_provider_authority), photoFile);

                        // The camera writes the full image to this URI, which is why the Ok result
                        // needs no data.
                        takePictureIntent.PutExtra(MediaStore.ExtraOutput, photoUri);

                        try
                        {
                            StartActivityForResult(takePictureIntent, MediaPickerActivity.TAKE_PHOTO_REQ_ID);
                        }
                        catch (ActivityNotFoundException)
                        {
                            HandleError("Could not open the camera", true);
                        }
                        break;
                    }
                case MediaPickerActivity.SELECT_IMG_REQ_ID:
                    {
                        var imageIntent = new Intent();
                        imageIntent.SetType("image/*");
                        // According to GoogleDrive API, it is highly 
                        // recommended to use ACTION_OPEN_DOCUMENT
                        // see: https://developers.google.com/drive/android/open
                        imageIntent.SetAction("android.intent.action.OPEN_DOCUMENT");
                        // Limits the picker to items that can be opened as a stream, which the
                        // result handling relies on.
                        imageIntent.AddCategory(Intent.CategoryOpenable);
                        StartActivityForResult(Intent.CreateChooser(imageIntent, AppResources.SelectPicture), MediaPickerActivity.SELECT_IMG_REQ_ID);
                        break;
                    }
				default:
					// shouldn't be able to get here
					HandleError("Bad request id: " + requestId, true);
					break;
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			try
			{
				switch (requestCode)
				{
					case MediaPickerActivity.TAKE_PHOTO_REQ_ID:
						// Result codes other than Ok and Canceled raise neither delegate.
						if (resultCode == Result.Ok)
						{
							MediaSelected?.Invoke(this, new MediaPickerArgs { RequestID = TAKE_PHOTO_REQ_ID });
						}
						else if (resultCode == Result.Canceled)
						{
							MediaSelectionCanceled?.Invoke(this, EventArgs.Empty);
						}
						break;

					case MediaPickerActivity.SELECT_IMG_REQ_ID:
						// Ok with null data or with no MediaSelected handler raises nothing.
						if (resultCode == Result.Canceled)
						{
							MediaSelectionCanceled?.Invoke(this, EventArgs.Empty);
						}
						else if (resultCode == Result.Ok && data != null && MediaSelected != null)
						{
                            // GoogleDrive specific code
                            // Call the GoogleDriveAPI to extract the stream from the file
                            if (data.Data.Host.Contains("docs.storage"))
                            {
                                // The download runs in the background, and the finally below runs
                                // at once, so the activity finishes while the download continues;
                                // the continuation is not tied to the UI thread.
                                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResourcesDisplay.LoadingImage);
                                this.DownloadGoogleDriveFile(data.Data).ContinueWith(task => 
                                {
                                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                                    // A faulted task or null result raises nothing; an empty Item2
                                    // means success.
                                    if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
                                    {
                                        if (string.IsNullOrEmpty(task.Result.Item2))
                                        {
                                            // success
                                            MediaSelected(this, new MediaPickerArgs { RequestID = SELECT_IMG_REQ_ID, MediaStream = task.Result.Item1 });
                                        }
                                        else
                                        {
                                            // Error
											HandleError(task.Result.Item2, false);
                                        }
                                    }
                                });
                            }
                            else // Regular file
                            {
                                // Non-Drive items are read synchronously here; a null stream
                                // raises nothing.
                                var inputStream = this.ContentResolver.OpenInputStream(data.Data);

                                if (inputStream != null)
                                {
									//apparently the stream we get is often closed..
									Stream st = FileStorage.CopyStream(inputStream);
									
                                    // The copy is independent, so closing the source does not
                                    // affect the stream handed to subscribers.
                                    inputStream.Close();
                                    MediaSelected?.Invoke(this, new MediaPickerArgs { RequestID = SELECT_IMG_REQ_ID, MediaStream = st });
                                }   
                            }
						}
						break;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				// Passes false because the finally block already finishes the activity.
				HandleError("Failed", false);
			}
			finally
			{
				((ScreenControl_Android)Dependentor.ScreenControl.GlobalInstance).IsMediaPickerActive = false;

				// Runs for every request code and outcome, so the activity never outlives one
				// result.
				FinishAndRemoveTask();
			}
		}

		/// <summary>
		/// Reports an error through MediaSelected with no stream; OnCreate paths finish here, while
		/// OnActivityResult paths pass false and rely on its finally.
		/// </summary>
		void HandleError(string error, bool finishActivity = true)
		{
			MediaSelected?.Invoke(this, new MediaPickerArgs { Error = error });

            if (finishActivity)
            {
			    FinishAndRemoveTask();
            }
		}

        /// <summary>
        /// Copies the item into a MemoryStream rewound to position 0 on a thread-pool thread and
        /// returns (stream, error), where an empty error means success. If the resolver gives no
        /// stream, both stay null/empty. Exceptions other than the ones listed leave error empty.
        /// </summary>
        private Task<Tuple<Stream,string>> DownloadGoogleDriveFile(Android.Net.Uri uri)
        {
			return Task.Run<Tuple<Stream, string>>(() => {
                Stream ret = null;
                Stream inputStream = null;
                string error = string.Empty;

                try
                {
                    inputStream = this.ContentResolver.OpenInputStream(uri);

                    if (inputStream != null)
                    {
                        ret = new MemoryStream();
                        inputStream.CopyTo(ret);
                        ret.Position = 0;
                    }
                }
				catch (FileNotFoundException)
				{
					// This catch comes before the IOException filter because FileNotFoundException
					// derives from IOException and would otherwise be reported as a network error.
					error = DorveRex.Core.AppResources.ImageFileNotFound;
				}
				catch (Exception ex) when (ex is Java.IO.IOException || ex is IOException)
                {
                    // An IOException while online yields a generic error.
                    error = Dependentor.NetworkControl.GlobalInstance.Connected() ? "Failed" : DorveRex.Core.AppResources.PleaseSwitchOnInternetConnection;
                }
                catch (Exception)
                {
                    // most likley error, but we don't want to handle error here...
                }
                finally
                {
                    if (inputStream != null)
                    {
                        // Closed on both success and failure; the returned MemoryStream does not
                        // depend on it.
                        inputStream.Close();
                    }
                }

                return Tuple.Create<Stream, string>(ret, error);
            });
        }
	}
}
