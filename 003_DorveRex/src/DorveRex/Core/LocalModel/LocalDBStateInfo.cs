using System;
using System.Threading.Tasks;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    /// <summary>
    /// The open local database of one signed-in user and its sync state. Synchronizer and
    /// LocalDBService share one instance; Synchronizer locks on it.
    /// </summary>
    public class LocalDBStateInfo
    {
        private readonly SQLiteConnection db;
        private ProfileID currentProfileId;

        public LocalDBStateInfo(SQLiteConnection db)
        {
            this.db = db;
        }

        public event EventHandler ProfileHasChanged;
        public event EventHandler LoggedOut;
        public event EventHandler DataHasChanged;

        /// <summary>
        /// Setting another value raises ProfileHasChanged.
        /// </summary>
        public ProfileID CurrentProfileId
        {
            get { return currentProfileId; }
            set
            {
                if (currentProfileId == value)
                    return;
                currentProfileId = value;
                ProfileHasChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// False while local changes wait to be sent to the server.
        /// </summary>
        public bool LocalDataSynced { get; set; }

        /// <summary>
        /// True from the start of a sync until SetGlobalsSynced.
        /// </summary>
        public bool IsSyncing { get; private set; }

        public void Syncing()
        {
            IsSyncing = true;
        }

        public void DataChanged()
        {
            DataHasChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stamps LastSynced on the local rows of the given profiles.
        /// </summary>
        public Task SetProfileSynced(ProfileID profileId)
        {
            var now = DateTime.Now;
            return Task.Run(() =>
            {
                foreach (var id in profileId.Ids)
                    db.Execute("update ProfileModel set LastSynced = ? where Id = ?", now, id);
            });
        }

        /// <summary>
        /// Stamps LastSynced on the config row and ends the sync.
        /// </summary>
        public Task SetGlobalsSynced()
        {
            var now = DateTime.Now;
            return Task.Run(() =>
            {
                db.Execute("update ConfigModel set LastSynced = ?", now);
                IsSyncing = false;
            });
        }

        /// <summary>
        /// Raises LoggedOut once the user's database is closed.
        /// </summary>
        public void Logout()
        {
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }
    }
}
