/*
 * Checks the Android layer inside the shared app that AppHost starts: the main activity's
 * start-up, image scaling, the gallery permission and picking a gallery picture. Each test first
 * reads AppHost.Activity so the app is running, then calls platform services on the main thread
 * through OnMain. The gallery test answers the activity's chooser request itself with a file it
 * wrote. It removes its handler afterwards.
 */
using System;
using System.IO;
using System.Linq;
using DorveRex.Core;
using DorveRex.XForms;
using Xamarin.Forms;
using Xunit;

namespace DorveRex.Tests
{
    public class MainActivityTests
    {
        [Fact]
        public void OnCreateRegistersThePlatformServicesAndShowsTheLoginPage()
        {
            // The first use of Activity launches the app. The main page is set asynchronously, so
            // the test waits for it.
            var activity = AppHost.Activity;
            AppHost.WaitFor(() => Application.Current?.MainPage != null);
            Assert.NotNull(AppHost.OnMain(() => Dependentor.Platform.GlobalInstance));
            Assert.NotNull(AppHost.OnMain(() => Dependentor.SettingsStorage.GlobalInstance));
            Assert.Equal(AppHost.ApiPath, Configuration.Current.APIPath);
            // When a NavigationPage wraps the page, its CurrentPage is checked; otherwise the main
            // page itself is checked.
            var page = AppHost.OnMain(() => Application.Current.MainPage is NavigationPage n ? n.CurrentPage : Application.Current.MainPage);
            // Only the type name is checked, so any page whose name contains Login passes.
            Assert.Contains("Login", page.GetType().Name);
        }

        [Fact]
        public async System.Threading.Tasks.Task APhotoLargerThanTheScreenIsScaledDownForTheGallery()
        {
            _ = AppHost.Activity;
            var photo = new System.IO.MemoryStream();
            // The 800 x 600 picture is asked to fit 200 x 200, so its width, the longer side, must
            // come out at 200.
            using (var bitmap = new SkiaSharp.SKBitmap(800, 600))
                bitmap.Encode(photo, SkiaSharp.SKEncodedImageFormat.Png, 100);
            var resized = await Dependentor.ImageUtility.Create().ResizeImageAsStream(photo, 200, 200, false);
            // Rewinds the result so DecodeBounds reads the image header from the start.
            resized.Position = 0;
            Assert.Equal(200, SkiaSharp.SKBitmap.DecodeBounds(resized).Width);
        }
    }

    public class MediaTests
    {
        [Fact]
        public void TheGalleryPermissionIsAskedOfAndroid()
        {
            _ = AppHost.Activity;
            // Only the returned task leaves the main thread. The test then blocks on Result from
            // its own thread, which leaves the main thread free to answer.
            var results = AppHost.OnMain(() => Dependentor.AppPermission.Create().RequestPermission(new[] { AppPermissionType.PhotoGallery })).Result;
            // One permission was asked for, so exactly one result comes back, and it must be
            // granted.
            Assert.True(results.Single().Granted);
        }

        [Fact]
        public void APictureFromTheGalleryThatNeedsNoScalingIsHandedOn()
        {
            _ = AppHost.Activity;
            // The 40 x 30 PNG is far under the 2560 limit, so it needs no scaling.
            var file = Path.Combine(Path.GetTempPath(), $"pick-{Guid.NewGuid():N}.png");
            using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
            using (var png = File.Create(file))
                bitmap.Encode(png, SkiaSharp.SKEncodedImageFormat.Png, 100);
            // The chooser answers with the file, as the gallery app would.
            EventHandler<Android.App.ActivityRequestedEventArgs> gallery = (s, e) =>
            {
                // Marking the request handled and posting the result to the main queue lets the
                // picker's call return before the result arrives.
                e.Handled = true;
                Android.OS.Looper.MainLooper.Post(() => ((Android.App.Activity)e.From).PerformActivityResult(e.RequestCode, Android.App.Result.Ok,
                    new Android.Content.Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file)))));
            };
            Android.App.Activity.ActivityRequested += gallery;
            try
            {
                // Set by the MediaSelected handler, which WaitFor polls for on the main thread.
                MediaPickerArgs picked = null;
                var picker = AppHost.OnMain(() => Dependentor.MediaPicker.Create());
                picker.MediaSelected += (s, a) => picked = a;
                // The selection's task is dropped because the outcome arrives through
                // MediaSelected. Returning 0 gives OnMain the result it needs.
                AppHost.OnMain(() => { picker.SelectGalleryImageAsync(2560, false); return 0; });
                AppHost.WaitFor(() => picked != null);
                Assert.Null(picked.Error);
                Assert.NotNull(picked.MediaStream);

                // A square thumbnail of the same picture, as a profile picture is picked.
                picked = null;
                // Picks the same file again, this time with a 256 limit and the square flag.
                AppHost.OnMain(() => { picker.SelectGalleryImageAsync(256, true); return 0; });
                AppHost.WaitFor(() => picked != null);
                Assert.Null(picked.Error);
            }
            finally
            {
                // Removing the handler stops the fake gallery from answering requests in later
                // tests.
                Android.App.Activity.ActivityRequested -= gallery;
            }
        }
    }
}
