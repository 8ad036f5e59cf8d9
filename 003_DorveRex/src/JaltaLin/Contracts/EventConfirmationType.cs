namespace JaltaLin.Contracts
{
    /// <summary>
    /// IfNotDone is the zero default.
    /// </summary>
    public enum EventConfirmationType
    {
        IfNotDone,
        AtTheBeginning,
        /// <summary>
        /// Same value as IfNotDone: confirmation asked at the end when not done.
        /// </summary>
        AtTheEnd = IfNotDone
    }
}
