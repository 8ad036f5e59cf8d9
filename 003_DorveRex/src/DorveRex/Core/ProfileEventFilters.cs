/*
 * Builds the option lists for event filters (profile tags, assisting carers and carer positions)
 * from the user database service. Initialize checks the requested flags, fetches each selected
 * list in turn and passes it through a Setup method that filters, labels and orders it into view
 * models. The positions step merges into the carer list built just before it. A failing step
 * leaves its list empty and records the exception under its flag, and the remaining steps still
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class ProfileEventFilters
    {
        protected IDBUserService dBService;

        /// <summary>
        /// Null until Initialize first runs, false while a call is in progress, and true once it
        /// finishes, whether or not a step failed.
        /// </summary>
        public bool? Initialized { get; protected set; }

        public ProfileEventFilters(IDBUserService dbService)
        {
            this.dBService = dbService;
        }

        public async Task<EventFiltersResult> Initialize(EventFilterType type, Guid? profileId, bool forOrganizationEvent = false)
        {
            var result = new EventFiltersResult
            {
                RequestedFilters = type,
                Exceptions = new Dictionary<EventFilterType, Exception>()
            };

            Initialized = false;

            if (type == EventFilterType.All || (type & EventFilterType.Tags) == EventFilterType.Tags)
            {
                try
                {
                    var tags = await dBService.GetTagsAsync(profileId);
                    result.Tags = SetupTags(tags);
                }
                catch (Exception e)
                {
                    result.Tags = new List<TagVM>();
                    result.Exceptions.Add(EventFilterType.Tags, e);
                }
            }

            if (type == EventFilterType.All || (type & EventFilterType.AssistingUser) == EventFilterType.AssistingUser)
            {
                try
                {
                    // When no profile id is given, profileId.Value throws, and the catch below
                    // records that under AssistingUser.
                    var assistingUsers = await dBService.SelectProfile(profileId.Value).AsMultiProfile().GetCarersAsync(profileId);
                    result.AssistingUsers = SetupAssistingUsers(assistingUsers, forOrganizationEvent);
                }
                catch (Exception e)
                {
                    result.AssistingUsers = new List<CarerInfoVM>();
                    result.Exceptions.Add(EventFilterType.AssistingUser, e);
                }
            }

            if (type == EventFilterType.All || (type & EventFilterType.Positions) == EventFilterType.Positions)
            {
                try
                {
                    var positions = await dBService.GetCarerPositionsAsync();
                    // Merges into the carer list from the step above. If AssistingUser was not
                    // requested, that list is still null and the result holds positions only.
                    result.AssistingUsers = SetupAssistingCarerPositions(result.AssistingUsers, positions);
                }
                catch (Exception e)
                {
                    // Keeps any carers already built and substitutes an empty list only when there
                    // are none.
                    if (result.AssistingUsers == null)
                        result.AssistingUsers = new List<CarerInfoVM>();

                    result.Exceptions.Add(EventFilterType.Positions, e);
                }
            }

            Initialized = true;

            return result;
        }

        /// <summary>
        /// Builds one flat list in this order: positions, separator, organization carers,
        /// separator, other carers. Carers without an Id are dropped, and the second separator goes
        /// in only when both carer groups are non-empty. Example: two positions, one organization
        /// carer and no others give [P1, P2, separator, Org1].
        /// </summary>
        protected IEnumerable<CarerInfoVM> SetupAssistingCarerPositions(IEnumerable<CarerInfoVM> assistingUsers, IEnumerable<CarerPositionModel> positions)
        {
            var list = new List<CarerInfoVM>();
            var separator = new CarerInfoVM
            {
                Id = Guid.Empty,
                Name = "------------------",
                Enabled = false,
                IsSeparator = true
            };

            if (positions != null && positions.Any())
            {
                list.AddRange(positions.Select(p => new CarerInfoVM
                {
                    Id = p.Id,
                    Name = p.Name,
                    IsCarerPosition = true
                }).ToList());

                if (assistingUsers != null && assistingUsers.Any())
                    list.Add(separator);
            }

            if (assistingUsers != null)
            {
                var organizationUsers = assistingUsers.Where(c => c.Id.HasValue && c.IsOrganizationCarer).ToList();
                var othersUsers = assistingUsers.Where(c => c.Id.HasValue && !c.IsOrganizationCarer).ToList();

                list.AddRange(organizationUsers);

                if (organizationUsers.Any() && othersUsers.Any())
                    list.Add(separator);

                list.AddRange(othersUsers);
            }

            return list;
        }

        /// <summary>
        /// Keeps carers that have a non-blank name or profile name, and drops organization users
        /// unless forOrganizationEvent is set. ProfileName is used as the display name when it is
        /// not blank.
        /// </summary>
        IEnumerable<CarerInfoVM> SetupAssistingUsers(IEnumerable<ProfileCarerModel> assistingUsers, bool forOrganizationEvent)
        {
            var users = assistingUsers
                .Where(el => (!string.IsNullOrWhiteSpace(el.Name) || !string.IsNullOrWhiteSpace(el.ProfileName)) &&
                             (!el.OrganizationUser || forOrganizationEvent))
                .Select(el => new CarerInfoVM
                {
                    Id = el.CarerId,
                    Name = !string.IsNullOrWhiteSpace(el.ProfileName) ? el.ProfileName : el.Name,
                    IsOrganizationCarer = el.OrganizationUser
                })
                .ToList();

            return users;
        }

        /// <summary>
        /// Keeps only profile tags, marks a tag global when it has a resource key, and returns
        /// global tags first, then the rest by name.
        /// </summary>
        protected IEnumerable<TagVM> SetupTags(IEnumerable<TagModel> tags)
        {
            var tmp = tags.Where(t => t.ProfileTag).Select(el => new TagVM
            {
                Id = el.Id,
                Name = CultureSettings.GetTagName(el.ResourceKey, el.Name),
                Global = !string.IsNullOrWhiteSpace(el.ResourceKey),
                Enabled = true,
                ProfileTag = el.ProfileTag,
                EventTag = el.EventTag,
                JournalTag = el.JournalTag,
                Color = el.Color == null ? Dependentor.Drawing.GlobalInstance.ColorTransparent : Dependentor.Drawing.GlobalInstance.ColorFromUint((uint)(0xff000000 + el.Color)),
                ColorValue = el.Color
            }).ToList();

            // The separator is non-global, so the ordering below puts it after every global tag
            // and sorts it by its dash name among the non-global ones.
            if (tmp.Any(t => t.Global))
            {
                tmp.Add(new TagVM
                {
                    Name = "------------------",
                    Global = false,
                    Color = Dependentor.Drawing.GlobalInstance.ColorTransparent,
                    IsSeparator = true
                });
            }

            return tmp
                .OrderByDescending(ct => ct.Global)
                .ThenBy(ct => ct.Name)
                .ToList();
        }
    }
}
