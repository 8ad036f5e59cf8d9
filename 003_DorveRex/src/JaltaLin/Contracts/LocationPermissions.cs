/*
 * Location permissions from 0 to 9, starting at an explicit zero. IPermissionRepository checks
 * them with or without a profile.
 */
namespace JaltaLin.Contracts
{
    public enum LocationPermissions
    {
        CreateProfile = 0,
        GlobalCalendar,
        View_Attendance,
        Modify_Attendance,
        View_Graduation,
        Modify_Graduation,
        Delete_Events,
        HasCallCentre,
        HasVideo,
        UploadToSIService
    };
}
