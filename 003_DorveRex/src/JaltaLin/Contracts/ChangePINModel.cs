namespace JaltaLin.Contracts
{
    /// <summary>
    /// The new PIN travels together with the account password.
    /// </summary>
    public class ChangePINModel
    {
        public string Password { get; set; }
        public string NewPIN { get; set; }
    }
}
