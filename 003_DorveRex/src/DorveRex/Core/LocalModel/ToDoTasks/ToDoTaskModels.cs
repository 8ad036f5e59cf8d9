/*
 * Local model names for the to-do task contracts, adding no members of their own.
 */
using JaltaLin.API.Contracts.ToDoTask;

namespace DorveRex.Core.LocalModel.ToDoTasks
{
    public class ToDoTaskInfoModel : ToDoTaskInfoContract
    {
    }

    public class ToDoTaskWithAssignmentModel : ToDoTaskWithAssignmentContract
    {
    }
}
