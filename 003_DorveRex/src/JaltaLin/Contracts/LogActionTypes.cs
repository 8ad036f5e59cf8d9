/*
 * Explicit values 0 to 7. The plain data actions hold 0 to 3.
 */
namespace JaltaLin.Contracts
{
    public enum LogActionTypes
    {
        Read = 0, 
        Add = 1,
        Delete = 2,
        Edit = 3,

        Authenticate = 4,
        VideoCallAuthenticate = 5,
        SIAttendanceUpload = 6,
        Lock = 7
    };
}
