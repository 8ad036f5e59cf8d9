/*
 * Loads the filter options for organization events: for each filter kind set in the requested
 * flags, it queries the database service, turns the rows into view models and stores them on one
 * result object. A failure in one kind is caught, leaves an empty list for that kind and is
 * recorded under its filter type, so the other kinds still load. The positions step builds on the
 * assisting users set by the step before it, so the order of the blocks matters.
 */
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public class OrganizationEventFilters : ProfileEventFilters
    {
        public OrganizationEventFilters(IDBUserService dbService) : base(dbService: dbService)
        {
        }

        public async Task<OrganizationEventFiltersResult> Initialize(EventFilterType type, string permission, Guid? profileId = null)
        {
            OrganizationEventFiltersResult result = new OrganizationEventFiltersResult
            {
                RequestedFilters = type,
                Exceptions = new Dictionary<EventFilterType, Exception>()
            };
            // Initialized stays false while loading. It is set back to true at the end even if
            // some kinds failed, because each failure is caught inside its own block.
            Initialized = false;
            if (type == EventFilterType.All || type.HasFlag(EventFilterType.Tags))
            {
                try
                {
                    // With a profile id, the tags come from that profile; without one, they come
                    // from the whole organization.
                    Task<IEnumerable<TagModel>> tagsQuery = profileId.HasValue ? dBService.GetTagsAsync(profileId) : dBService.GetOrganizationTagsAsync();
                    var tags = await tagsQuery;
                    result.Tags = SetupTags(tags);
                }
                catch (Exception e)
                {
                    result.Tags = new List<TagVM>();
                    result.Exceptions.Add(EventFilterType.Tags, e);
                }
            }
            if (type == EventFilterType.All || type.HasFlag(EventFilterType.AssistingUser))
            {
                try
                {
                    var assistingUsers = await dBService.GetOrganizationUsers();
                    result.AssistingUsers = SetupAssistingUsers(assistingUsers);
                }
                catch (Exception e)
                {
                    result.AssistingUsers = new List<CarerInfoVM>();
                    result.Exceptions.Add(EventFilterType.AssistingUser, e);
                }
            }
            if (type == EventFilterType.All || type.HasFlag(EventFilterType.Positions))
            {
                try
                {
                    var positions = await dBService.GetCarerPositionsAsync();
                    // Positions are added onto the users from the previous block. When that block
                    // did not run, the list passed in here is still null.
                    result.AssistingUsers = SetupAssistingCarerPositions(result.AssistingUsers, positions);
                }
                catch (Exception e)
                {
                    // Keeps the result's user list non-null when this step fails, whether or not
                    // the users step ran.
                    if (result.AssistingUsers == null)
                    {
                        result.AssistingUsers = new List<CarerInfoVM>();
                    }
                    result.Exceptions.Add(EventFilterType.Positions, e);
                }
            }
            if (type == EventFilterType.All || type.HasFlag(EventFilterType.Units))
            {
                try
                {
                    var locations = await dBService.GetLocationsForPermission(permission);
                    result.Locations = LocationVM.BuildLocationTree(locations);
                }
                catch(Exception e)
                {
                    result.Locations = new List<LocationVM>();
                    result.Exceptions.Add(EventFilterType.Units, e);
                }
            }

            Initialized = true;
            return result;
        }

        /// <summary>
        /// Maps organization users to carer view models marked as organization carers. It drops any
        /// user whose display name is null, empty or whitespace, so three users with one blank name
        /// give two entries.
        /// </summary>
        IEnumerable<CarerInfoVM> SetupAssistingUsers(IEnumerable<OrganizationUserModel> assistingUsers)
        {
            var assistingUsersVms = assistingUsers.Where(el => !string.IsNullOrWhiteSpace(el.DisplayName)).Select(el => new CarerInfoVM
            {
                Id = el.Id,
                Name = el.DisplayName,
                IsOrganizationCarer = true
            }).ToList();
            return assistingUsersVms;
        }
    }
}
