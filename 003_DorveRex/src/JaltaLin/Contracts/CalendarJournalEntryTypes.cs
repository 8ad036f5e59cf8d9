/*
 * Six journal entry kinds numbered 0 to 5. General is the zero default.
 */
namespace JaltaLin.Contracts
{
    public enum CalendarJournalEntryTypes
    {
        General,
        TaskStatusChange,
        EventStatusChange,
        EventDone,
        EventNotDone,
        EventCancelled
    }
}
