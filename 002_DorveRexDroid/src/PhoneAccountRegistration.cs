/*
 * Builds a self-managed Telecom phone account that supports video calling, registers it with the
 * system TelecomManager and returns its handle. A lazily created single instance exposes this;
 * each call rebuilds and re-registers an account whose id and connection service class are fixed,
 * varying only by the package passed in.
 */
using Android.Telecom;
using Android.Content;
using Android.App;
using Android.OS;

namespace DorveRex.Droid
{
    public class PhoneAccountRegistration
    {
        public static PhoneAccountRegistration _instance;

        private PhoneAccountRegistration() { }

        /// <summary>
        /// The instance is created on first access, and that same object is returned afterwards.
        /// </summary>
        public static PhoneAccountRegistration Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PhoneAccountRegistration();
                }
                return _instance;
            }
        }
        public PhoneAccountHandle GetPhoneAccountHandle(string packageName, Context context)
        {
            System.Diagnostics.Trace.WriteLine("TELECOM: GetPhoneAccountHandle 1");
            // The handle ties the account to a connection service class inside the given package,
            // a fixed account id and the current process's user.
            var pah = new PhoneAccountHandle(new ComponentName(packageName, "com.cyvimex.droid.CyvimexConnectionService"), "UniqueId1234", Process.MyUserHandle());
            var pab = new PhoneAccount.Builder(pah, "CustomAccount");
            // SelfManaged marks the account as one whose calls the app handles itself instead of
            // through the system dialer UI.
            pab.SetCapabilities(PhoneAccountCapabilities.VideoCalling | PhoneAccountCapabilities.SupportsVideoCalling | PhoneAccountCapabilities.SelfManaged);
            pab.SetShortDescription("Cyvimex VOIP");
            var pa = pab.Build();


            System.Diagnostics.Trace.WriteLine("TELECOM: GetPhoneAccountHandle 2");
            var telecomManager = (TelecomManager)context.GetSystemService(Context.TelecomService);
            System.Diagnostics.Trace.WriteLine("TELECOM: GetPhoneAccountHandle 3");
            // The account is registered before the handle is returned, so callers receive a handle
            // that Telecom already knows.
            telecomManager.RegisterPhoneAccount(pa);
            System.Diagnostics.Trace.WriteLine("TELECOM: GetPhoneAccountHandle 4");
            return pah;
        }
    }
}
