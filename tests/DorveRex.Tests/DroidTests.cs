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
    }
}
