namespace JaltaLin.Contracts
{
    /// <summary>
    /// Deletes the signed-in account; the push registration goes along so it is removed too.
    /// </summary>
    public class DeleteAccountBindingModel
    {
        public string Password { get; set; }
        public string PushRegistrationId { get; set; }
        public string PushPlatform { get; set; }
    }
}
