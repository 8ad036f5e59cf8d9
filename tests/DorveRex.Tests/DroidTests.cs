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
            var activity = AppHost.Activity;
            AppHost.WaitFor(() => Application.Current?.MainPage != null);
            Assert.NotNull(AppHost.OnMain(() => Dependentor.Platform.GlobalInstance));
            Assert.NotNull(AppHost.OnMain(() => Dependentor.SettingsStorage.GlobalInstance));
            Assert.Equal(AppHost.ApiPath, Configuration.Current.APIPath);
            var page = AppHost.OnMain(() => Application.Current.MainPage is NavigationPage n ? n.CurrentPage : Application.Current.MainPage);
            Assert.Contains("Login", page.GetType().Name);
        }

        [Fact]
        public async System.Threading.Tasks.Task APhotoLargerThanTheScreenIsScaledDownForTheGallery()
        {
            _ = AppHost.Activity;
            var photo = new System.IO.MemoryStream();
            using (var bitmap = new SkiaSharp.SKBitmap(800, 600))
                bitmap.Encode(photo, SkiaSharp.SKEncodedImageFormat.Png, 100);
            var resized = await Dependentor.ImageUtility.Create().ResizeImageAsStream(photo, 200, 200, false);
            resized.Position = 0;
            Assert.Equal(200, SkiaSharp.SKBitmap.DecodeBounds(resized).Width);
        }
    }
}
