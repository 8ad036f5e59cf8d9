/*
 * Names five time ranges, from yesterday to tomorrow, that serve as keys for grouping upcoming
 * events.
 */
namespace Cyvimex.Core
{
	public enum UpcomingEventsGroupKey
	{
		Yesterday,
		FromMidnight,
		NearestXHours,
		TillMidnight,
		Tomorrow
	}
}
