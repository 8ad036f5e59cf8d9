/*
 * Three identity document kinds. Passport is zero and the default.
 */
namespace JaltaLin.Contracts
{
    public enum AuthDocumentTypes
    {
        Passport,
        DriversLicense,
        IDCard
    }
}
