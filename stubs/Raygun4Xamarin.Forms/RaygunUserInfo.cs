// Stand-in for Raygun4Xamarin.Forms.RaygunUserInfo: who a crash report is about.
namespace Raygun4Xamarin.Forms
{
    public class RaygunUserInfo
    {
        public RaygunUserInfo(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public string UUID { get; set; }
    }
}
