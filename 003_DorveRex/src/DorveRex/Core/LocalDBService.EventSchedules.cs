/*
 * Turns a recurring event schedule into separate event instances for a time window, and saves an
 * edited schedule together with its child rows. getEvent maps each time from
 * DBUtils.GenerateOccurrences to an EventModel that copies the schedule's fields.
 * saveEventScheduleModel first moves full-day times to day bounds. It then updates the schedule
 * row and syncs profile links, tasks, exceptions and tags. For each collection it inserts rows
 * missing from the database and deletes rows absent from the model. It regenerates reminders and
 * commits, and any exception rolls the whole transaction back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;
using Newtonsoft.Json;
using Cyvimex.Common;
using static DorveRex.Core.DBUtils;

namespace DorveRex.Core
{
    public partial class LocalDBService : MultiProfileService, IDBUserService, IDBGlobalService, Cyvimex.Common.Video.Interfaces.IDBVideoSignallingService, IDBSingleProfileService, IDBMultiProfileService
    {
        #region Events

        /// <summary>
        /// Builds one EventModel per occurrence in the window, copying the schedule's fields onto
        /// each instance.
        /// </summary>
        private IEnumerable<EventModel> getEvent(EventScheduleModelEx schedule, DateTime timeFrom, DateTime timeTo)
        {
            // LeaveTime keeps the schedule's duration: with FirstOccurrence 09:00 and LeaveTime
            // 10:30, an occurrence at 09:00 on another day gets leave time 10:30 that day; a null
            // LeaveTime or one equal to FirstOccurrence gives null. HasTasks is true only for a
            // non-null, non-empty Tasks list. CarerPositionName and CarerName both take
            // AssistanceCarer, each only when its matching id is set.
            var occurrences = DBUtils.GenerateOccurrences(schedule, timeFrom, timeTo).Select(dt =>
                new EventModel()
                {
                    Time = dt,
                    Title = schedule.Title,
                    AssistanceNeeded = schedule.AssistanceNeeded,
                    EventImageId = schedule.EventImageId,
                    Color = schedule.Color,
                    InfoCardId = schedule.InfoCardId,
                    AutoShowInfoCard = schedule.AutoShowInfoCard,
                    EventAction = schedule.Action,
                    GroupingEvent = schedule.GroupingEvent,
                    ServiceEvent = schedule.ServiceEvent,
                    IsVisit = schedule.IsVisit,
                    LeaveTime = schedule.LeaveTime != null && schedule.LeaveTime != schedule.FirstOccurrence ? dt + (schedule.LeaveTime.Value - schedule.FirstOccurrence) : (DateTime?)null,
                    EventScheduleId = schedule.Id,
                    ProfileEventScheduleId = schedule.ProfileEventScheduleId,
                    FullDay = schedule.FullDay,
                    ConfirmationRequired = schedule.ConfirmationRequired,
                    HideTime = schedule.HideTime,
                    HideOnCalendar = schedule.HideOnCalendar,
                    DisableModification = schedule.DisableModification,
                    EventTypeValue = schedule.EventTypeValue,
                    Description = schedule.Description,
                    EventSoundId = schedule.EventSoundId,
                    Readonly = schedule.Readonly,
                    Special = schedule.Special,
                    CarerId = schedule.CarerId,
                    CarerPositionId = schedule.CarerPositionId,
                    JournalEntryRequiredOnDone = schedule.JournalEntryRequiredOnDone,
                    OrganizationEvent = schedule.IsOrganizationEvent,
                    HasTasks = schedule.Tasks?.Any()==true,
                    ProfileEvent = schedule.ProfileEvent,
                    CarerPositionName = schedule.CarerPositionId != null ? schedule.AssistanceCarer: null,
                    CarerName = schedule.CarerId != null ? schedule.AssistanceCarer: null,

                });

            // Select is deferred, so the mapping runs only when the caller enumerates the result.
            return occurrences;
        }
        #endregion

        /// <summary>
        /// Writes the schedule and its child rows as one unit; passing ignoreReminders as true
        /// skips reminder regeneration.
        /// </summary>
        private async Task saveEventScheduleModel(EventScheduleModel eventScheduleModel, bool ignoreReminders = false)
        {
            try
            {
                // Full-day events are stored spanning a whole day.
                if (eventScheduleModel.FullDay)
                {
                    // A start of 14:30 becomes midnight of the same day.
                    if (eventScheduleModel.FirstOccurrence.TimeOfDay.TotalMinutes != 0)
                    {
                        eventScheduleModel.FirstOccurrence = eventScheduleModel.FirstOccurrence.Add(-eventScheduleModel.FirstOccurrence.TimeOfDay);
                    }
                    // 1439 minutes is 23:59, so a leave time of 10:15 becomes 23:59 of that same
                    // day; values already at 23:59 or later stay as they are.
                    if (eventScheduleModel.LeaveTime.HasValue && eventScheduleModel.LeaveTime.Value.TimeOfDay.TotalMinutes < 1439)
                    {
                        eventScheduleModel.LeaveTime = eventScheduleModel.LeaveTime.Value.Add(-eventScheduleModel.LeaveTime.Value.TimeOfDay).AddDays(1).AddMinutes(-1);
                    }
                }
                // The transaction opens after normalization, so every write below commits or rolls
                // back together.
                this.BeginTransaction();

                // A null child collection below leaves its rows as they are, while an empty list
                // deletes all existing rows of that kind.
                dbService.Update(eventScheduleModel, typeof(EventScheduleModel));
                if (eventScheduleModel.ProfileEventSchedules != null)
                {
                    //Update profile schedules
                    var existingProfileEventSchedules = dbService.Table<ProfileEventScheduleModel>().Where(psm => psm.EventScheduleId == eventScheduleModel.Id).ToList();
                    // Profile links are matched by ProfileId only, so an existing link is neither
                    // updated nor re-inserted.
                    foreach (var profile in eventScheduleModel.ProfileEventSchedules)
                    {
                        // EventScheduleId is set on every incoming profile, including ones that
                        // already exist and are not inserted.
                        profile.EventScheduleId = eventScheduleModel.Id;
                        //Insert new ones
                        if (!existingProfileEventSchedules.Any(ep => ep.ProfileId == profile.ProfileId))
                        {
                            dbService.Insert(profile);
                        }
                    }

                    //Remove obsolete ones
                    foreach (var existing in existingProfileEventSchedules.Where(existing => !eventScheduleModel.ProfileEventSchedules.Any(current => current.ProfileId == existing.ProfileId)))
                    {
                        // Removes links whose ProfileId is no longer in the model's list.
                        dbService.Delete(existing);
                    }
                }
                if (eventScheduleModel.Tasks != null)
                {
                    //Update tasks
                    var existingEventScheduleTasks = dbService.Table<EventScheduleTaskModel>().Where(t => t.EventScheduleId == eventScheduleModel.Id).ToList();

                    // Tasks are matched by Id; a task whose Id already exists is not written
                    // again, so edits to its other fields are not saved here.
                    foreach (var task in eventScheduleModel.Tasks)
                    {
                        task.EventScheduleId = eventScheduleModel.Id;

                        //Insert new ones
                        if (!existingEventScheduleTasks.Any(et => et.Id == task.Id))
                        {
                            dbService.Insert(task);
                        }

                    }
                    //Remove obsolete ones
                    foreach (var existing in existingEventScheduleTasks.Where(existing => !eventScheduleModel.Tasks.Any(current => current.Id == existing.Id)).ToList())
                    {
                        // The ToList above takes a snapshot before deleting, so deleting does not
                        // change the sequence being iterated.
                        dbService.Delete(existing);
                    }

                }
                if (eventScheduleModel.Exceptions != null)
                {

                    //Update exceptions
                    var existingExceptions = dbService.Table<EventScheduleExceptionModel>().Where(se => se.EventScheduleId == eventScheduleModel.Id).ToList();

                    // Exceptions are stored as new rows keyed by date. Matching on both the insert
                    // and delete sides compares the date part against DateTimeDB.
                    foreach (var exception in eventScheduleModel.Exceptions)
                    {
                        //Insert new ones
                        var ex = new EventScheduleExceptionModel { DateTimeDB = exception.Date, EventScheduleId = eventScheduleModel.Id };

                        // existingExceptions is read once before the loop, so two incoming
                        // exceptions on the same date each pass this check.
                        if (!existingExceptions.Any(ee => ee.DateTimeDB == exception.Date))
                        {
                            dbService.Insert(ex);
                        }
                    }
                    //Remove obsolete ones
                    foreach (var existing in existingExceptions.Where(existing => !eventScheduleModel.Exceptions.Any(current => current.Date == existing.DateTimeDB)).ToList())
                    {
                        // An existing row survives only if some incoming exception has the same
                        // date as its DateTimeDB.
                        dbService.Delete(existing);
                    }
                }

                //Update Tags
                if (eventScheduleModel.Tags != null)
                {
                    // Tags arrive as plain values compared to TagId, and each missing one gets a
                    // new link row.
                    var existingTags = dbService.Table<EventScheduleTagModel>().Where(se => se.EventScheduleId == eventScheduleModel.Id).ToList();

                    foreach (var tag in eventScheduleModel.Tags)
                    {
                        //Insert new ones
                        if (!existingTags.Any(ee => ee.TagId == tag))
                        {
                            dbService.Insert(new EventScheduleTagModel { TagId = tag, EventScheduleId = eventScheduleModel.Id });
                        }

                    }
                    //Remove obsolete ones
                    foreach (var existing in existingTags.Where(existing => !eventScheduleModel.Tags.Any(current => current == existing.TagId)).ToList())
                    {
                        // Removes tag links whose TagId is no longer listed on the model.
                        dbService.Delete(existing);
                    }
                }

                if (!ignoreReminders)
                {
                    // Reminders are rebuilt inside the transaction, so a failure here also rolls
                    // back the schedule writes.
                    await this.RegenerateReminders(eventScheduleModel, false);
                }
                this.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Undoes every write since BeginTransaction before the error propagates.
                this.RollbackTransaction();
                // A bare throw rethrows the original exception with its stack trace for the
                // caller.
                throw;
            }
        }
    }
}
