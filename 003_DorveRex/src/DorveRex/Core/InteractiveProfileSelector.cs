/*
 * Resolves which single profile an action should run on, and asks the user to choose when a
 * multi-profile has more than one sub-profile. The choice is offered in an action sheet labelled
 * with GetDisplayName, and the picked label is matched back to a sub-profile by that same name.
 * RunOnSelectedProfile builds on SelectProfile: it runs the callback on the main thread only after
 * a profile was actually chosen.
 */
namespace DorveRex.Core
{
    using System.Linq;
    using System.Threading.Tasks;

    using static DorveRex.Core.Dependentor;

    /// <summary>
    /// Shows a selection dialog in case of multiple profiles and calls a callback with the selected profile.
    /// </summary>
    public class InteractiveProfileSelector : ProfileSelector
    {
        /// <inheritdoc />
        public override void RunOnSelectedProfile(Profile profile, System.Action<Profile> action)
        {
            // The selection is not awaited, so this method returns immediately. A cancelled or
            // faulted selection simply never calls the action.
            this.SelectProfile(profile)
                .ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                    {
                        // The continuation may run off the UI thread, so the action is marshalled
                        // onto the main thread.
                        Platform.GlobalInstance.BeginInvokeOnMainThread(() => action(t.Result));
                    }
                });
        }

        /// <inheritdoc />
        public override async Task<SingleProfile> SelectProfile(Profile profile)
        {
            if (profile is MultiProfile multiProfile)
            {
                var profiles = multiProfile.SubProfiles;
                // A single sub-profile needs no dialog and falls through to the default profile.
                if (profiles.Count() > 1)
                {
                    var res = await UserDialogs.GlobalInstance.ActionSheetAsync(
                        AppResources.PleaseSelectDisplayProfile,
                        AppResources.Cancel,
                        null,
                        null,
                        profiles.Select(p => GetDisplayName(p)).ToArray());
                    // Cancel maps to null. Otherwise the first profile with the chosen label wins,
                    // so two profiles with equal labels always resolve to the earlier one.
                    return res == AppResources.Cancel ? null : profiles.First(p => GetDisplayName(p) == res);
                }

                return profile.DefaultSingleProfile;
            }

            return profile.DefaultSingleProfile;
        }

        internal static string GetDisplayName(SingleProfile prof)
        {
            // Concatenating null adds nothing, so a profile without an organization is labelled
            // with its short name and a trailing space, for example "Ann ".
            return prof.ShortName + " " + (!string.IsNullOrEmpty(prof.OrganizationName) ? prof.OrganizationName : null);
        }
    }
}
