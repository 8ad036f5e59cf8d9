namespace JaltaLin.Contracts
{
    /// <summary>
    /// General is the zero default.
    /// </summary>
    public enum EventTypes
    {
        General,
        Call,
        /// <summary>
        /// Same value as General.
        /// </summary>
        Event = General
    }
}
