/*
 * Extends the event filter result with a collection of location view models.
 */
using DorveRex.Core.HelperModels;
using System.Collections.Generic;

namespace DorveRex.Core
{
    public class OrganizationEventFiltersResult : EventFiltersResult
    {
        public IEnumerable<LocationVM> Locations { get; set; }
    }
}
