namespace JaltaLin.Contracts
{
    /// <summary>
    /// What deleting the current account would affect. No caller reads a member yet.
    /// </summary>
    public class AccountDeletionConflictContract
    {
    }
}
