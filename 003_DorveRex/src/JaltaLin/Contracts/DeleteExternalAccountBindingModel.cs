namespace JaltaLin.Contracts
{
    /// <summary>
    /// Deletes an account signed in by an external login, confirmed by its auth code.
    /// </summary>
    public class DeleteExternalAccountBindingModel
    {
        public string AuthCode { get; set; }
        public string PushRegistrationId { get; set; }
        public string PushPlatform { get; set; }
    }
}
