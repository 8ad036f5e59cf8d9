namespace JaltaLin.Contracts
{
    /// <summary>
    /// PIN change for a user signed in by an external login, confirmed by its auth code.
    /// </summary>
    public class ChangePINModelForExternalUser
    {
        public string AuthCode { get; set; }
        public string NewPIN { get; set; }
    }
}
