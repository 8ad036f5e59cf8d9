namespace JaltaLin.Contracts
{
    /// <summary>
    /// Values are implicit; Done is 0.
    /// </summary>
    public enum EventStatuses
    {
        Done,
        Cancelled,
        NotDone,
        Missed
    }
}
