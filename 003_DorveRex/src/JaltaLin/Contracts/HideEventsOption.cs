namespace JaltaLin.Contracts
{
    // could used as flags combination
    public enum HideEventsOption
    {
        /// <summary>
        /// Powers of two, so options can be ORed, e.g. NotFollowedUp | MarkedAsDone is 6; no member
        /// is 0.
        /// </summary>
        All = 1,
        NotFollowedUp = 2,
        MarkedAsDone = 4
    }
}
