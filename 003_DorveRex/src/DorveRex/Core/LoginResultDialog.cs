/*
 * Holds a login and password pair as plain settable strings.
 */
namespace DorveRex.Core {
    public class LoginResultDialog {
        #region Computed Properties
        public string Login {
            get;
            set;
        }

        public string Password {
            get;
            set;
        }
        #endregion
    }
}
