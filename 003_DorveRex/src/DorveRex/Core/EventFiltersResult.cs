/*
 * Result of loading event filter options: the filters requested, the available tags and assisting
 * users, and any exception keyed by filter type.
 */
using System.Collections.Generic;
using DorveRex.Core.HelperModels;

namespace DorveRex.Core
{
    public class EventFiltersResult
    {
        public EventFilterType RequestedFilters { get; set; }

        public IEnumerable<TagVM> Tags { get; set; }

        public IEnumerable<CarerInfoVM> AssistingUsers { get; set; }

        public IDictionary<EventFilterType, System.Exception> Exceptions { get; set; }
    }
}
