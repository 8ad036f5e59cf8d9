/*
 * Each test signs a new device user in through the app, which creates and migrates that user's
 * database file. It then signs the user out and opens the file with its own SQLiteConnection and
 * LocalDBService. xUnit makes a new instance for each test and disposes it afterwards, so Dispose
 * closes every connection that test opened. Most tests use a weekly schedule whose first
 * occurrence is a Monday, read over one month. Without exceptions that month's occurrences fall on
 * days 4, 11, 18 and 25.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using SQLite;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// The local database of one signed-in user: the file SynchronizedDataService opens (and
    /// DBMigrator creates or upgrades) when a device user signs in, read and written through
    /// LocalDBService.
    /// </summary>
    public class LocalDatabaseTests : IDisposable
    {
        /// <summary>
        /// The read window for occurrences: from March1 up to April1, which holds the four Mondays
        /// the tests count on.
        /// </summary>
        private static readonly DateTime March1 = new DateTime(2024, 3, 1), April1 = new DateTime(2024, 4, 1);
        /// <summary>
        /// Every connection Open makes is kept here so that Dispose can close it when the test
        /// ends.
        /// </summary>
        private readonly List<SQLiteConnection> opened = new List<SQLiteConnection>();

        public void Dispose() => opened.ForEach(c => c.Close());

        /// <summary>
        /// Signs a device user in as the app does; this opens (and migrates) the user's database.
        /// </summary>
        private static async Task<SynchronizedDataService> SignIn(string deviceUser)
        {
            _ = AppHost.Activity;
            var login = new SynchronizedDataService(new WebAPIService(), new LocalDBService());
            // RegisterDevice's result is cast so that tests can read UserId and sign out.
            return (SynchronizedDataService)await login.RegisterDevice(deviceUser);
        }

        /// <summary>
        /// The file name is the user id as 32 hex digits with no dashes, plus .db3. The upgrade
        /// test relies on this being the file the app opens at sign-in.
        /// </summary>
        private static string DatabasePath(Guid userId) =>
            Path.Combine(Dependentor.FileSystem.GlobalInstance.GetDeviceStorageDirectory(), userId.ToString("N") + ".db3");

        private LocalDBService Open(string path, Guid userId)
        {
            var connection = new SQLiteConnection(path);
            opened.Add(connection);
            // LocalDBStateInfo gets the same connection, so state and data are read through one
            // handle.
            return new LocalDBService(new LocalDBStateInfo(connection), connection, userId);
        }

        /// <summary>
        /// A new user's database with one profile, that profile selected.
        /// </summary>
        private async Task<(LocalDBService db, LocalDBService anna)> NewUserWithProfile()
        {
            var user = await SignIn("device-" + Guid.NewGuid().ToString("N"));
            var userId = user.UserId;
            // The session is signed out before the file is opened here, so the test works on the
            // database through its own LocalDBService.
            await user.Logout(false);
            var db = Open(DatabasePath(userId), userId);
            var profile = new ProfileModel { ShortName = "Anna" };
            await db.CreateProfile(profile);
            // SelectProfile gives a service scoped to the new profile; the cast exposes ProfileId.
            return (db, (LocalDBService)db.SelectProfile(profile.Id));
        }

        private static EventScheduleModel Weekly(Guid profileId, params DateTime[] exceptions) => new EventScheduleModel
        {
            Title = "Swimming",
            IntervalType = IntervalTypes.Weekly,
            Interval = 1,
            FirstOccurrence = new DateTime(2024, 3, 4, 9, 30, 0), // a Monday
            Exceptions = exceptions.ToList(),
            ProfileEventSchedules = new List<ProfileEventScheduleModel> { new ProfileEventScheduleModel { ProfileId = profileId } }
        };

        /// <summary>
        /// Gives the day of the month of each occurrence in the window, in the order the service
        /// returns them.
        /// </summary>
        private static async Task<int[]> Days(LocalDBService service) =>
            (await service.GetAllCalendarOccurrencesAsync(March1, April1)).Select(e => e.Item.Time.Day).ToArray();

        [Fact]
        public async Task AWeeklyScheduleIsReadBackOnItsWeekdayWithoutTheExceptionDay()
        {
            var (_, anna) = await NewUserWithProfile();
            // An exception on day 11 should remove only that Monday, leaving 4, 18 and 25.
            var schedule = Weekly(anna.ProfileId, new DateTime(2024, 3, 11));
            await anna.InsertEventSchedule(schedule);

            var events = (await anna.GetAllCalendarOccurrencesAsync(March1, April1)).ToList();
            Assert.Equal(new[] { 4, 18, 25 }, events.Select(e => e.Item.Time.Day));
            Assert.All(events, e =>
            {
                Assert.Equal(anna.ProfileId, e.ForProfileId);
                Assert.Equal(schedule.Id, e.Item.EventScheduleId);
                // Each occurrence keeps FirstOccurrence's time of day, 09:30.
                Assert.Equal(new TimeSpan(9, 30, 0), e.Item.Time.TimeOfDay);
                Assert.Equal("Swimming", e.Item.Title);
            });
            var stored = await anna.GetEventScheduleDetailsAsync(schedule.Id);
            Assert.Equal(new DateTime(2024, 3, 11), Assert.Single(stored.Exceptions));
            Assert.Equal(anna.ProfileId, Assert.Single(stored.ProfileEventSchedules).ProfileId);
        }

        [Fact]
        public async Task TheOnlyCarerWithWriteAccessIsTheLastOneBesideAReadOnlyCarer()
        {
            var (db, anna) = await NewUserWithProfile();
            // WriteAccess is set only on the user's own row, so it is the sole carer with write
            // access even though two carers are stored.
            await anna.InsertCarerAsync(new ProfileCarerModel { ProfileId = anna.ProfileId, CarerId = db.UserId, Name = "Me", WriteAccess = true });
            await anna.InsertCarerAsync(new ProfileCarerModel { ProfileId = anna.ProfileId, CarerId = Guid.NewGuid(), Name = "Reader" });
            Assert.True(await anna.IsLastCarer());
        }

        [Fact]
        public async Task AnEditedScheduleReplacesItsExceptionsAndANullListKeepsThem()
        {
            var (_, anna) = await NewUserWithProfile();
            var schedule = Weekly(anna.ProfileId, new DateTime(2024, 3, 11));
            await anna.InsertEventSchedule(schedule);

            // Saving a new list replaces the old one: day 11 comes back and day 18 drops out,
            // giving 4, 11, 25.
            schedule.Exceptions = new List<DateTime> { new DateTime(2024, 3, 18) };
            await anna.UpdateEventSchedule(schedule);
            Assert.Equal(new[] { 4, 11, 25 }, await Days(anna));

            // With Exceptions null the stored exceptions stay as they were, so the days are still
            // 4, 11, 25 while the title changes.
            schedule.Exceptions = null;
            schedule.Title = "Pool";
            await anna.UpdateEventSchedule(schedule);
            Assert.Equal(new[] { 4, 11, 25 }, await Days(anna));
            Assert.Equal("Pool", (await anna.GetEventScheduleDetailsAsync(schedule.Id)).Title);

            // An exception at the event's time stays on each later save of the schedule.
            schedule.Exceptions = new List<DateTime> { new DateTime(2024, 3, 11, 9, 30, 0) };
            // An exception at 09:30 on day 11 replaces the one on day 18. Saving twice checks that
            // a second save of the same list keeps it, giving 4, 18, 25.
            await anna.UpdateEventSchedule(schedule);
            await anna.UpdateEventSchedule(schedule);
            Assert.Equal(new[] { 4, 18, 25 }, await Days(anna));

            // Deleting the schedule removes all its occurrences from the month.
            await anna.DeleteEventSchedule(schedule.Id);
            Assert.Empty(await Days(anna));
        }

        [Fact]
        public async Task TheServersCopyOfAnOccurrenceUpdatesItsLocalRowAndAnotherProfileSharesItsEventInfoId()
        {
            var (db, anna) = await NewUserWithProfile();
            var ben = new ProfileModel { ShortName = "Ben" };
            await db.CreateProfile(ben);
            var schedule = Weekly(anna.ProfileId);
            // The schedule is linked to both profiles, so both share its occurrences.
            schedule.ProfileEventSchedules.Add(new ProfileEventScheduleModel { ProfileId = ben.Id });
            await anna.InsertEventSchedule(schedule);
            var day = new DateTime(2024, 3, 18);
            Guid carerA = Guid.NewGuid(), carerB = Guid.NewGuid();

            // The first local record is confirmed and lists two carers.
            await anna.SetEventInfo(new EventInfoModel { EventScheduleId = schedule.Id, ProfileId = anna.ProfileId, EventTime = day, ConfirmedAt = day, Users = new List<Guid> { carerA, carerB } }, null);
            var first = await anna.GetEventInfo(schedule.Id, day);
            // The Synchronizer stores the server's record of the same occurrence, under the server's row id.
            var fromServer = new ProfileEventInfoContract { Id = Guid.NewGuid(), EventInfoId = first.EventInfoId, ProfileId = anna.ProfileId, EventScheduleId = schedule.Id, EventDate = day, CancelledAt = day, Users = new List<Guid> { carerB } };
            // The server's record has a different row id but the same EventInfoId. It carries a
            // cancellation, no confirmation and only the second carer.
            db.SynchEventInfo(EventInfoModel.FromContract(fromServer), new EventInfoTaskModel[0], true, true);

            // The local row keeps its own Id and EventInfoId but takes the server's fields: the
            // confirmation is gone and only one carer is left.
            var second = Assert.Single(await anna.GetEventInfos(schedule.Id, March1, April1));
            Assert.Equal(first.Id, second.Id);
            Assert.Equal(first.EventInfoId, second.EventInfoId);
            Assert.Null(second.ConfirmedAt);
            Assert.Equal(new[] { carerB }, second.Users);
            // The calendar shows the day-18 occurrence as cancelled, not confirmed.
            var shown = (await anna.GetAllCalendarOccurrencesAsync(March1, April1)).Single(e => e.Item.Time.Day == 18).Item;
            Assert.Equal(day, shown.Cancelled);
            Assert.Null(shown.Confirmed);

            var benService = (LocalDBService)db.SelectProfile(ben.Id);
            await benService.SetEventInfo(new EventInfoModel { EventScheduleId = schedule.Id, ProfileId = ben.Id, EventTime = day, ConfirmedAt = day }, null);
            // The second profile gets its own row for the same occurrence, yet shares the first
            // profile's EventInfoId.
            var bens = await benService.GetEventInfo(schedule.Id, day);
            Assert.NotEqual(first.Id, bens.Id);
            Assert.Equal(first.EventInfoId, bens.EventInfoId);
            // Writing the second profile's record leaves the first profile's cancellation in
            // place.
            Assert.NotNull((await anna.GetEventInfo(schedule.Id, day)).CancelledAt);
        }

        [Fact]
        public async Task ABulkStatusChangeWithAMissingJournalEntryWritesNothing()
        {
            var (_, anna) = await NewUserWithProfile();
            var schedule = Weekly(anna.ProfileId);
            // This is marked as an organization event, which the test pairs with journal entries.
            schedule.IsOrganizationEvent = true;
            await anna.InsertEventSchedule(schedule);
            DateTime day4 = new DateTime(2024, 3, 4), day11 = new DateTime(2024, 3, 11);
            var done = new EventInfoModel { EventScheduleId = schedule.Id, ProfileId = anna.ProfileId, EventTime = day4, ConfirmedAt = day4, CalendarJournalEntry = new CalendarJournalBaseContract { Entry = "Swam 20 lengths" } };
            var cancelled = new EventInfoModel { EventScheduleId = schedule.Id, ProfileId = anna.ProfileId, EventTime = day11, CancelledAt = day11 };

            // The cancelled record has no journal entry, so the whole call fails and the confirmed
            // one is not stored either, as the next line checks.
            await Assert.ThrowsAsync<Exception>(() => anna.SetEventInfos(new[] { done, cancelled }, null));
            Assert.Empty(await anna.GetEventInfos(schedule.Id, March1, April1));

            cancelled.CalendarJournalEntry = new CalendarJournalBaseContract { Entry = "Pool closed" };
            // With an entry on each record, both are written.
            await anna.SetEventInfos(new[] { done, cancelled }, null);
            Assert.Equal(2, (await anna.GetEventInfos(schedule.Id, March1, April1)).Count());
        }

        [Fact]
        public async Task MarkingARowModifiedRaisesTheConfigFlagTheSynchronizerReads()
        {
            var (db, anna) = await NewUserWithProfile();
            // Marking the profile row modified sets the row's Modified flag and ProfilesModified,
            // but not DataModified.
            await db.UpdateSyncInfo<ProfileModel>(anna.ProfileId, true);
            var config = await db.GetConfig();
            Assert.True(config.ProfilesModified);
            Assert.False(config.DataModified);
            Assert.True((await db.GetProfileAsync(anna.ProfileId)).Modified);

            // The flag's name goes into the SQL text, so only a column of the table is accepted.
            await Assert.ThrowsAsync<ArgumentException>(() => db.UpdateConfigModifiedFlag("DataModified\" = 1, \"DbVersion", true));
            Assert.False((await db.GetConfig()).DataModified);
        }

        [Fact]
        public async Task AnOldDatabaseIsUpgradedWhenItsUserSignsIn()
        {
            // Both sign-ins use the same device user name, so the second one opens the file this
            // test writes by hand.
            var device = "device-" + Guid.NewGuid().ToString("N");
            var user = await SignIn(device);
            var path = DatabasePath(user.UserId);
            await user.Logout(false);
            int currentVersion;
            // The version a freshly created database carries; the upgraded file must end at the
            // same number.
            using (var fresh = new SQLiteConnection(path))
                currentVersion = fresh.Table<ConfigModel>().Single().DbVersion;
            // The new file is deleted so that the version 1 file takes its place at the same path.
            File.Delete(path);

            // A version 1 file: dates in the columns that later got a DB suffix, event infos tied
            // to the profile's link row, sync versions already counted up. Columns a table gains
            // later read NULL in old rows, so the schedule's Deleted flag is there from the start.
            Guid profileId = Guid.NewGuid(), scheduleId = Guid.NewGuid(), linkId = Guid.NewGuid();
            var first = new DateTime(2024, 3, 4, 9, 30, 0);
            using (var old = new SQLiteConnection(path))
            {
                old.Execute("create table ConfigModel (Id integer primary key autoincrement, DbVersion integer)");
                old.Execute("insert into ConfigModel (DbVersion) values (1)");
                old.Execute("create table ProfileModel (Id varchar(36) primary key, ShortName varchar, ScreenNoteRotationInterval integer, EventSchedulesVersion integer, EventInfosVersion integer)");
                // Its sync versions are nonzero, 7 and 9; after the upgrade both must read 0.
                old.Execute("insert into ProfileModel values (?, 'Anna', 0, 7, 9)", profileId);
                old.Execute("create table EventScheduleModel (Id varchar(36) primary key, Deleted integer, Title varchar, IntervalTypeValue integer, Interval integer, RemindersCount integer, FirstOccurrence bigint, ValidTo bigint, LeaveTime bigint)");
                // RemindersCount 2 should become two reminder messages; FirstOccurrence is written
                // to the old date column.
                old.Execute("insert into EventScheduleModel values (?, 0, 'Swimming', ?, 1, 2, ?, null, null)", scheduleId, (int)IntervalTypes.Weekly, first);
                old.Execute("create table ProfileEventScheduleModel (Id varchar(36) primary key, EventScheduleId varchar(36), ProfileId varchar(36))");
                old.Execute("insert into ProfileEventScheduleModel values (?, ?, ?)", linkId, scheduleId, profileId);
                old.Execute("create table EventInfoModel (Id varchar(36) primary key, ProfileEventScheduleId varchar(36), EventTimeDB bigint)");
                // This event info points at the link row, not at a profile and schedule.
                old.Execute("insert into EventInfoModel values (?, ?, ?)", Guid.NewGuid(), linkId, first.Date);
                old.Execute("create table ScreenMessageModel (Id varchar(36) primary key, ValidFrom bigint, ValidTo bigint, LeaveTime bigint)");
            }

            // Signing in again runs the upgrade on the handmade file.
            user = await SignIn(device);
            var userId = user.UserId;
            await user.Logout(false);

            var db = Open(DatabasePath(userId), userId);
            Assert.Equal(currentVersion, (await db.GetConfig()).DbVersion);
            var anna = (LocalDBService)db.SelectProfile(profileId);
            var schedule = await anna.GetEventScheduleDetailsAsync(scheduleId);
            Assert.Equal(first, schedule.FirstOccurrence);                  // to 2: dates copied to the DB columns
            Assert.True(schedule.ProfileEvent);                             // to 7: a linked schedule is a profile event
            // The upgraded schedule has no exceptions, so all four Mondays appear.
            Assert.Equal(new[] { 4, 11, 18, 25 }, await Days(anna));
            var reminders = (await anna.GetScreenMessageByEventScheduleId(scheduleId)).ToList(); // to 8: one a day before
            // The first occurrence is on day 4 and there are two reminders, so their ValidFrom
            // days are 3 and 2.
            Assert.Equal(new[] { new DateTime(2024, 3, 3), new DateTime(2024, 3, 2) }, reminders.Select(r => r.ValidFrom).OrderByDescending(d => d));
            Assert.All(reminders, r => Assert.Equal(profileId, Assert.Single(r.ProfileScreenMessages).ProfileId));
            var profile = await db.GetProfileAsync(profileId);
            // A stored interval of 0 reads back as Seconds_120 after the upgrade.
            Assert.Equal(NoteRotationInterval.Seconds_120, profile.ScreenNoteRotationInterval);
            Assert.Equal((0, 0), (profile.EventSchedulesVersion, profile.EventInfosVersion)); // to 11: fetch all again
            // The event info tied to the link row is not found for the profile over any date
            // range.
            Assert.Empty(await anna.GetEventInfos(scheduleId, DateTime.MinValue, DateTime.MaxValue));
        }
    }
}
