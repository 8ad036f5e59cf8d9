namespace JaltaLin.Contracts
{
    /// <summary>
    /// IfNotDone is the zero default.
    /// </summary>
    public enum EventConfirmationType
    {
        IfNotDone,
        AtTheBeginning
    }
}
