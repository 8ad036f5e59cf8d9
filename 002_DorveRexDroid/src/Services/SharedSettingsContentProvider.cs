/*
 * Exposes three boolean settings to other apps through an exported content provider that uses one
 * permission for both reading and writing. Query and Update pick the setting by its key passed as
 * the selection string. Values are stored through ISettingsStorage as bool.ToString strings. Query
 * answers with a one-row key/value cursor. Update returns 0 for a known key and -1 otherwise.
 * Insert, Delete and GetType do nothing.
 */
using System;

using Android.Content;
using Android.Database;
using Android.OS;

using DorveRex.Core;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Droid.Services
{
    [ContentProvider(new[] { "com.cyvimex.display.settings" }, Name = "com.cyvimex.display.SharedSettingsContentProvider", Exported = true, GrantUriPermissions = true, ReadPermission = "com.cyvimex.display.ACCESS_SETTINGS_PERMISSION", WritePermission = "com.cyvimex.display.ACCESS_SETTINGS_PERMISSION")]
    public class SharedSettingsContentProvider : ContentProvider
    {
        // columns[0] holds the key and columns[1] the value string in every cursor that Query
        // returns.
        private string[] columns = { "key", "value" };

        private static readonly string LOCK_SETTING = "LockTheDisplay";
        private static readonly string RUN_IN_TESTMODE_SETTING = "RunInTestMode";
        private static readonly string TEST_ISLAND_LOGIN_SETTING = "TestIslandLogin";

        // Created in OnCreate; each property reads and writes through it.
        ISettingsStorage Storage;

        private bool LockTheDisplay
        {
            // Only the exact string "True" reads as true. Any other stored value, or none at all,
            // reads false.
            get { return Storage.GetValue(LOCK_SETTING) == true.ToString(); }
           set { Storage.PutValue(LOCK_SETTING, value.ToString()); }
        }

        public bool RunInTestMode
        {
            get { return Storage.GetValue(RUN_IN_TESTMODE_SETTING) == true.ToString(); }
            set { Storage.PutValue(RUN_IN_TESTMODE_SETTING, value.ToString()); }
        }

        public bool TestIslandLogin
        {
            get { return Storage.GetValue(TEST_ISLAND_LOGIN_SETTING) == true.ToString(); }
            set { Storage.PutValue(TEST_ISLAND_LOGIN_SETTING, value.ToString()); }
        }

        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            MatrixCursor rc = null;
            // A blank selection or a null uri returns a null cursor, and so does an unrecognized
            // key.
            if ((string.IsNullOrWhiteSpace(selection) == true) || (uri == null))
            {
                return rc;
            }
            else if (selection == RUN_IN_TESTMODE_SETTING)
            {
                var spoofingLocations = RunInTestMode;
                rc = new MatrixCursor(columns);

                // For example, selection "RunInTestMode" with "True" stored yields the row
                // ("RunInTestMode", "True").
                rc.NewRow().Add(columns[0], selection).Add(columns[1], spoofingLocations.ToString());
            }
            else if (selection == TEST_ISLAND_LOGIN_SETTING)
            {
                var spoofingLocations = TestIslandLogin;
                rc = new MatrixCursor(columns);

                rc.NewRow().Add(columns[0], selection).Add(columns[1], spoofingLocations.ToString());
            }
            else if (selection == LOCK_SETTING)
            {
                var spoofingLocations = LockTheDisplay;
                rc = new MatrixCursor(columns);

                rc.NewRow().Add(columns[0], selection).Add(columns[1], spoofingLocations.ToString());
            }

            return rc;
        }

        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            var isEnabled = false;
            var rc = -1;
            if ((uri == null) && (string.IsNullOrWhiteSpace(selection) == true) && (selectionArgs != null) && (selectionArgs.Length > 0))
            {
                return rc;
            }
            else
            {
                try
                {
                    // The new value is read from ContentValues under the same key as the
                    // selection, for example {"LockTheDisplay": true} with selection
                    // "LockTheDisplay". Any exception while reading it returns -1 with nothing
                    // stored.
                    isEnabled = values.GetAsBoolean(selection);
                }
                catch (Exception)
                {
                    return rc;
                }

                {
                    if (selection == RUN_IN_TESTMODE_SETTING)
                    {
                        RunInTestMode = isEnabled;
                        // 0 marks a successful write. An unrecognized key leaves rc at -1.
                        rc = 0;
                    }
                    else if (selection == TEST_ISLAND_LOGIN_SETTING)
                    {
                        TestIslandLogin = isEnabled;
                        rc = 0;
                    }
                    else if (selection == LOCK_SETTING)
                    {
                        LockTheDisplay = isEnabled;
                        rc = 0;
                    }
                }
            }

            return rc;
        }

        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            // Settings cannot be deleted or inserted, and no MIME type is reported.
            return 0;
        }

        public override string GetType(Android.Net.Uri uri)
        {
            return null;
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            return null;
        }

        public override bool OnCreate()
        {
            // Storage is set up here because Android calls OnCreate before serving queries.
            // Returning true reports a successful start.
            Storage = new SettingsStorage_Android(Context);

            return true;
        }
    }
}
