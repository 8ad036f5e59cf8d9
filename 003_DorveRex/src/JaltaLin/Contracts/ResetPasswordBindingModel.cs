namespace JaltaLin.Contracts
{
    /// <summary>
    /// Sets a forgotten password with the token from the reset link.
    /// </summary>
    public class ResetPasswordBindingModel
    {
        public string UserId { get; set; }

        public string Token { get; set; }

        public string Password { get; set; }

        public string ConfirmPassword { get; set; }
    }
}
