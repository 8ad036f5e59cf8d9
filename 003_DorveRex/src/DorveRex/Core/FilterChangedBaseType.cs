/*
 * Base flags for which filters changed, covering assisting user, location, profile name, or all
 * filters.
 */
namespace DorveRex.Core
{
    public class FilterChangedBaseType
    {
        public bool AssistingUserFilter { get; set; }

        public bool LocationFilter { get; set; }

        public bool ProfileNameFilter { get; set; }

        public bool AllFilters { get; set; }
    }
}
