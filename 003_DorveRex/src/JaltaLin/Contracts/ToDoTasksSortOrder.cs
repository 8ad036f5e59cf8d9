/*
 * Sort orders by creation date or due date. CreationDateDescending is the zero default.
 */
namespace JaltaLin.Contracts
{
    public enum ToDoTasksSortOrder
    {
        CreationDateDescending,
        CreationDateAscending,
        DueDateDescending,
        DueDateAscending
    }
}
