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
        Missed,

        /// <summary>
        /// Other names used by callers for the same values.
        /// </summary>
        Validated = Done,
        Confirmed = Done,
        New = Done,
        Pending = NotDone
    }
}
