// Stand-in for Raygun4Xamarin.Forms.RaygunSettings: the settings the app sets on the client.
namespace Raygun4Xamarin.Forms
{
    public class RaygunSettings
    {
        public string ApplicationVersion { get; set; }
    }
}
