namespace JaltaLin.Contracts
{
    /// <summary>
    /// Journal text attached to an event status change.
    /// </summary>
    public class CalendarJournalBaseContract
    {
        public string Entry { get; set; }
        public CalendarJournalEntryTypes EntryType { get; set; }
    }
}
