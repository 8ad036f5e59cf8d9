namespace JaltaLin.Contracts
{
    /// <summary>
    /// New account; Token is set only for an invited user.
    /// </summary>
    public class RegisterBindingModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string DisplayName { get; set; }
        public string PhoneNumber { get; set; }
        public string Token { get; set; }
        public string PreferredLanguage { get; set; }
        public string PromoCode { get; set; }
    }
}
