using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// The setup-code page of a display profile: asks the server for a code that a display device
    /// enters to sign in as the profile.
    /// </summary>
    public class GenerateCodeVM : INotifyPropertyChanged
    {
        readonly Func<Task<string>> getCode;
        readonly bool institutionProfile;
        bool busy;

        public GenerateCodeVM(Action close, Func<Task<string>> getCode, bool institutionProfile)
        {
            this.getCode = getCode;
            this.institutionProfile = institutionProfile;
            CancelCommand = new Command(p => close());
            GenerateCodeCommand = new Command(async p => await GenerateCode(), p => !busy);
        }

        public ICommand CancelCommand { get; }
        public ICommand GenerateCodeCommand { get; }

        string _DisplayCode;
        public string DisplayCode
        {
            get { return _DisplayCode; }
            private set
            {
                _DisplayCode = value;
                NotifyPropertyChanged(nameof(DisplayCode));
                NotifyPropertyChanged(nameof(DisplayCodeSet));
                NotifyPropertyChanged(nameof(GenerateText));
            }
        }

        public bool DisplayCodeSet => !string.IsNullOrEmpty(DisplayCode);

        /// <summary>
        /// Once a code is shown the button makes a new one.
        /// </summary>
        public string GenerateText => DisplayCodeSet ? AppResources.StartNew : AppResources.SetupDisplayCode;

        /// <summary>
        /// An organisation's profile keeps its code; a private profile's code is valid for a
        /// limited time.
        /// </summary>
        public string GenerateCodeLabel => institutionProfile
            ? AppResources.DisplayCodeUseCase
            : AppResources.DisplayCodeUseCase + " " + AppResources.DisplayCodeValidFor + " " + AppResources.DisplayCodeRecreatable;

        async Task GenerateCode()
        {
            busy = true;
            ((Command)GenerateCodeCommand).CanActionInvalid();
            try
            {
                DisplayCode = await getCode();
            }
            catch (Exception e)
            {
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed + ": " + e.Message);
            }
            finally
            {
                busy = false;
                ((Command)GenerateCodeCommand).CanActionInvalid();
            }
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
