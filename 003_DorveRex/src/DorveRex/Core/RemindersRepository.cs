/*
 * Writes a fresh set of reminders through the single-profile database service by comparing it
 * against the stored set on Id.
 */
using DorveRex.Core.LocalModel;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public class RemindersRepository
	{
		private RemindersFactory remindersFactory;
		private IDBSingleProfileService dBService;

		public RemindersRepository(IDBSingleProfileService dBService)
		{
			this.dBService = dBService;
			this.remindersFactory = new RemindersFactory();
		}

		public async Task Update(IEnumerable<ScreenMessageModel> existingReminders, IEnumerable<ScreenMessageModel> newReminders, System.DateTime eventoccurence)
		{
            // Each new reminder whose Id already exists is updated and the rest are inserted, one
            // awaited call at a time. Stored reminders missing from the new set are deleted last,
            // and ToList fixes that set before the deletes run.
            var toDelete = existingReminders.Where(er => !newReminders.Any(r => r.Id == er.Id));
            foreach (var newReminder in newReminders)
			{
                if (existingReminders.Any(er => er.Id == newReminder.Id))
                {
                    await dBService.UpdateScreenMessageAsync(newReminder);
                }
                else
                {
                    await dBService.InsertScreenMessageAsync(newReminder);
                }
            }
            foreach (var reminder in toDelete.ToList())
            {
                await dBService.DeleteScreenMessageAsync(reminder.Id);
            }
		}
	}
}
