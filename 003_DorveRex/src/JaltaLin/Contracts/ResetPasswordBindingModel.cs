namespace JaltaLin.Contracts
{
    /// <summary>
    /// Sets a forgotten password. No caller fills a member yet.
    /// </summary>
    public class ResetPasswordBindingModel
    {
    }
}
