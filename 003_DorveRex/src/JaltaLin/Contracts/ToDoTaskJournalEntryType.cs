/*
 * TaskDone is zero and TaskNotDone is one. The trailing comma adds no member.
 */
namespace JaltaLin.Contracts
{
    public enum ToDoTaskJournalEntryType
    {
        TaskDone,
        TaskNotDone,
    }
}
