/*
 * Brings the local SQLite database up to the current schema version. Migrate first runs
 * CreateTable for every model and then reads DbVersion from the first ConfigModel row. It runs, in
 * list order, every registered step whose target is above that version, and finally stores
 * currentVersion in the row. A database with no config row is treated as new and skips all steps,
 * while a stored version of 0 or less counts as 1 and gets every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorveRex.Core.Business;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.DBWrappper.DBMigrations
{
    internal class DBMigrator
    {
        /// <summary>
        /// Pairs a target schema version with the action that brings the data to it.
        /// </summary>
        private class Migration
        {
            public int ToVersion;
            public Action<SQLiteConnection> Migrate;

            public Migration(int toVersion, Action<SQLiteConnection> migrate)
            {
                ToVersion = toVersion;
                Migrate = migrate;
            }
        }

        /// <summary>
        /// Steps run in the order they are added, so targets must stay ascending; there is no step
        /// for 9, so a database at 8 runs only the steps for 10 and 11.
        /// </summary>
        private static List<Migration> migrations;
        /// <summary>
        /// Also serves as the target of the last registered step and as the version written after
        /// every run.
        /// </summary>
        private const int currentVersion = 11;

        static DBMigrator()
        {
            migrations = new List<Migration>();
            migrations.Add(new Migration(2, new Action<SQLiteConnection>(Migrate002)));
            migrations.Add(new Migration(3, new Action<SQLiteConnection>(Migrate003)));
            migrations.Add(new Migration(4, new Action<SQLiteConnection>(ReloadGamesAndStreams)));
            migrations.Add(new Migration(5, new Action<SQLiteConnection>(EventInfoNotPerProfile)));
            migrations.Add(new Migration(6, new Action<SQLiteConnection>(NotesRotationInterval)));
            migrations.Add(new Migration(7, new Action<SQLiteConnection>(ProfileEvent)));
            migrations.Add(new Migration(8, new Action<SQLiteConnection>(Reminders)));
            migrations.Add(new Migration(10, new Action<SQLiteConnection>(AskPINLoginReset)));
            migrations.Add(new Migration(currentVersion, new Action<SQLiteConnection>(ResetEventInfos)));
        }

        public static void Migrate(SQLiteConnection db)
        {
            // sqlite-net's CreateTable creates missing tables and adds new columns to existing
            // ones, so the columns that the SQL steps below read and write exist before any step
            // runs.
            db.CreateTable<ProfileModel>();
            db.CreateTable<EventScheduleModel>();
            db.CreateTable<EventScheduleMasterModel>();
            db.CreateTable<ProfileEventScheduleModel>();
            db.CreateTable<EventInfoModel>();
            db.CreateTable<ScreenMessageModel>();
            db.CreateTable<EventScheduleExceptionModel>();
            db.CreateTable<ProfileScreenMessageModel>();
            db.CreateTable<ConfigModel>();
            db.CreateTable<CarerModel>();
            db.CreateTable<ProfileCarerModel>();
            db.CreateTable<EventImageModel>();
            db.CreateTable<TagModel>();
            db.CreateTable<EventScheduleTagModel>();
            db.CreateTable<InfoCardModel>();
            db.CreateTable<GalleryImageModel>();
            db.CreateTable<OrganizationGalleryImageModel>();
            db.CreateTable<EventSoundModel>();
            db.CreateTable<GameModel>();
            db.CreateTable<ProfileGameModel>();
            db.CreateTable<StreamSourceModel>();
            db.CreateTable<ProfileStreamSourceModel>();
            db.CreateTable<ProfileViewModel>();
            db.CreateTable<EventInfoUserModel>();
            db.CreateTable<ScreenMessageExceptionModel>();
            db.CreateTable<LicenceModel>();
            db.CreateTable<GameStateModel>();
            db.CreateTable<ProfilePermissionModel>();
            db.CreateTable<GlobalPermissionModel>();
            db.CreateTable<CarerPositionModel>();
            db.CreateTable<EventScheduleTaskModel>();
            db.CreateTable<EventInfoTaskModel>();
            db.CreateTable<OrganizationConfigModel>();
            db.CreateTable<SystemColourModel>();

            int version;

            var configs = db.Table<ConfigModel>();
            ConfigModel config;

            if (configs.Count() > 0)
            {
                config = configs.First();

                if (config.DbVersion > 0)
                {
                    version = config.DbVersion;
                }
                else
                {
                    version = 1;
                }
            }
            else
            {
                config = new ConfigModel();
                version = currentVersion;
            }

            // Example: a stored version of 7 runs the steps for 8, 10 and 11, in that order.
            foreach (var mig in migrations.Where(m => m.ToVersion > version))
            {
                mig.Migrate(db);
            }

            config.DbVersion = currentVersion;
            // InsertOrReplace writes the new row or overwrites the existing one with the same
            // primary key.
            db.InsertOrReplace(config);
        }

        /// <summary>
        /// Copies each old date column into its DB-suffixed counterpart on event schedules;
        /// Migrate003 does the same for screen messages.
        /// </summary>
        private static void Migrate002(SQLiteConnection db)
        {
            db.CreateCommand("update EventScheduleModel set FirstOccurrenceDB=FirstOccurrence").ExecuteNonQuery();
            db.CreateCommand("update EventScheduleModel set ValidToDB=ValidTo").ExecuteNonQuery();
            db.CreateCommand("update EventScheduleModel set LeaveTimeDB=LeaveTime").ExecuteNonQuery();
        }

        private static void Migrate003(SQLiteConnection db)
        {
            db.CreateCommand("update ScreenMessageModel set ValidFromDB=ValidFrom").ExecuteNonQuery();
            db.CreateCommand("update ScreenMessageModel set ValidToDB=ValidTo").ExecuteNonQuery();
            db.CreateCommand("update ScreenMessageModel set LeaveTimeDB=LeaveTime").ExecuteNonQuery();
        }

        /// <summary>
        /// Empties games and stream sources and sets every profile's ProfileConfigVersion to 0.
        /// </summary>
        private static void ReloadGamesAndStreams(SQLiteConnection db)
        {
            db.CreateCommand("delete from GameModel").ExecuteNonQuery();
            db.CreateCommand("delete from StreamSourceModel").ExecuteNonQuery();
            db.CreateCommand("update ProfileModel set ProfileConfigVersion=0").ExecuteNonQuery();
        }

        /// <summary>
        /// Fills ProfileId and EventScheduleId on each event info from the
        /// ProfileEventScheduleModel row it references; infos without that reference are left
        /// alone.
        /// </summary>
        private static void EventInfoNotPerProfile(SQLiteConnection db)
        {
            db.CreateCommand(@"update EventInfoModel set 
                ProfileId = (select ProfileId from ProfileEventScheduleModel where Id = ProfileEventScheduleId),
                EventScheduleId = (select EventScheduleId from ProfileEventScheduleModel where Id = ProfileEventScheduleId)
                where ProfileEventScheduleId is not null").ExecuteNonQuery();
        }

        /// <summary>
        /// Only profiles with an interval of 0 get 120; other values are kept.
        /// </summary>
        private static void NotesRotationInterval(SQLiteConnection db)
        {
            db.CreateCommand("Update ProfileModel set ScreenNoteRotationInterval = 120 where ScreenNoteRotationInterval = 0").ExecuteNonQuery();
        }

        /// <summary>
        /// ProfileEvent becomes 1 when at least one profile is linked to the schedule, and 0
        /// otherwise.
        /// </summary>
        private static void ProfileEvent(SQLiteConnection db)
        {
            db.CreateCommand("Update EventScheduleModel set ProfileEvent = CASE WHEN (select count(*) from ProfileEventScheduleModel where EventScheduleId=EventScheduleModel.Id)=0 THEN 0 ELSE 1 END").ExecuteNonQuery();
        }

        private static void Reminders(SQLiteConnection db)
        {
            // Existing schedule-bound reminder messages are deleted first, so regenerating them
            // below does not duplicate them.
            db.Table<ScreenMessageModel>()
                .Delete(m => m.EventScheduleId != null && m.TypeValue == (int)MessageType.EventReminder);

            var events = db.Table<EventScheduleModel>()
                .Where(e => e.RemindersCount > 0);

            var factory = new RemindersFactory();
            foreach (var e in events)
            {
                var profileIds = db.Table<ProfileEventScheduleModel>()
                    .Where(p => p.EventScheduleId == e.Id)
                    .Select(p => p.ProfileId);

                var reminders = factory.CreateReminders(e.FirstOccurrence, e.Id, profileIds, e.RemindersCount);
                foreach (var reminder in reminders)
                {
                    // Each reminder is inserted before its profile links, and the links are
                    // inserted only when there are any.
                    db.Insert(reminder);
                    if (reminder.ProfileScreenMessages.Count > 0)
                    {
                        db.InsertAll(reminder.ProfileScreenMessages);
                    }
                }
            }
        }

        private static void AskPINLoginReset(SQLiteConnection db)
        {
            // Clears the stored UsersAskedToLoginWithPIN setting by writing null; the database
            // itself is not touched.
            Dependentor.SettingsStorage.GlobalInstance.PutValue("UsersAskedToLoginWithPIN", null);
        }

        /// <summary>
        /// Deletes all event infos and their user rows, and sets both the schedule and the info
        /// version counters on every profile to 0.
        /// </summary>
        private static void ResetEventInfos(SQLiteConnection db)
        {
            db.CreateCommand("delete from EventInfoModel").ExecuteNonQuery();
            db.CreateCommand("delete from EventInfoUserModel").ExecuteNonQuery();
            db.CreateCommand("update ProfileModel set EventSchedulesVersion=0").ExecuteNonQuery();
            db.CreateCommand("update ProfileModel set EventInfosVersion=0").ExecuteNonQuery();
        }
    }
}
