/*
 * Adds importance, not-done-only and sort-order flags to the base filter change type.
 */
namespace DorveRex.Core
{
    public class ToDoTaskFilterChangedType : FilterChangedBaseType
    {
        public bool ImportanceFilter { get; set; }

        public bool ShowNotDoneOnly { get; set; }

        public bool SortOrderFilter { get; set; }
    }
}
