/*
 * A view model for confirming an identity document against an authentication photo. The user picks
 * a document type and enters its number, issue date, optional expiry date and a comment. Confirm
 * raises ConfirmWithLoginRequested with a contract built from those fields, and Cancel or Done
 * raise Close. When the constructor gets earlier confirmation data, it fills the form from that
 * data and starts uploading the photo through dbService at once. IsSaving blocks every command
 * while an upload runs, and UI state changes are sent to the main thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.Interfaces;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class ProfileVideoAuthImageConfirmVM : INotifyPropertyChanged
    {
        private readonly Stream photoStreamForUI;
        private readonly IDBSingleProfileService dbService;
        private readonly DorveRex.Core.Interfaces.ILogger logger;
        private bool reconfirming;

        private bool _StatusInfoVisible;

        public event Action Close;

        public event Action<ProfileAuthConfirmationContract, bool> ConfirmWithLoginRequested;

        public ICommand ConfirmCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand DoneCommand { get; set; }

        /// <summary>
        /// An ID card needs no expiry date; the other types do. For example, a Passport with a
        /// number and an issue date but no expiry date gives false. Every type needs a non-empty
        /// number and an issue date.
        /// </summary>
        public bool CanConfirm => (_SelectedDocumentType == AuthDocumentTypes.IDCard || DocumentExpiryDate != null) && !string.IsNullOrEmpty(DocumentNo) && DocumentIssueDate != null;

        private bool _IsReadOnly = false;

        public bool IsReadOnly
        {
            get => _IsReadOnly;
            set { _IsReadOnly = value; NotifyPropertyChanged("IsReadOnly"); }
        }

        private bool _IsSaving = false;

        public bool IsSaving
        {
            get => _IsSaving;
            set { _IsSaving = value; NotifyPropertyChanged("IsSaving"); }
        }

        /// <summary>
        /// Each read builds a new image source from photoStreamForUI, using a delegate that passes
        /// it through FileStorage.CopyStream. It is null when no stream was stored.
        /// </summary>
        public object Photo => photoStreamForUI == null ? null : ImageUtility.GlobalInstance.ImageSourceFromStream(() => FileStorage.CopyStream(photoStreamForUI));

        public int Orientation { get; set; }

        private string _StatusInfo = string.Empty;

        public string StatusInfo
        {
            get => _StatusInfo;
            protected set { _StatusInfo = value; NotifyPropertyChanged("StatusInfo"); }
        }

        public bool StatusInfoVisible
        {
            get => _StatusInfoVisible;
            set { _StatusInfoVisible = value; NotifyPropertyChanged("StatusInfoVisible"); }
        }

        private DateTime? _DocumentIssueDate;

        public DateTime? DocumentIssueDate
        {
            get => _DocumentIssueDate;
            set
            {
                _DocumentIssueDate = value;
                NotifyPropertyChanged(nameof(DocumentIssueDate));
                NotifyPropertyChanged(nameof(CanConfirm));
            }
        }

        public bool ShowDocumentExpiryDate => _SelectedDocumentType != AuthDocumentTypes.IDCard;

        private string _DocumentNo;

        public string DocumentNo
        {
            get => _DocumentNo;
            set
            {
                _DocumentNo = value;
                NotifyPropertyChanged(nameof(DocumentNo));
                NotifyPropertyChanged(nameof(CanConfirm));
            }
        }

        private DateTime? _DocumentExpiryDate;

        public DateTime? DocumentExpiryDate
        {
            get => _DocumentExpiryDate;
            set
            {
                _DocumentExpiryDate = value;
                NotifyPropertyChanged(nameof(DocumentExpiryDate));
                NotifyPropertyChanged(nameof(CanConfirm));
            }
        }

        private string _Comment;

        public string Comment
        {
            get => _Comment;
            set
            {
                _Comment = value;
                NotifyPropertyChanged(nameof(Comment));
            }
        }

        private AuthDocumentTypes _SelectedDocumentType = AuthDocumentTypes.Passport;

        /// <summary>
        /// This is a public field set to today's date when the object is built. It raises no change
        /// notification.
        /// </summary>
        public DateTime MinimumExpiryDate = DateTime.Now.Date;

        private string _ConfirmText;

        public string ConfirmText
        {
            get => _ConfirmText;
            set
            {
                _ConfirmText = value;
                NotifyPropertyChanged(nameof(ConfirmText));
            }
        }

        public int FontSize => 24;

        /// <summary>
        /// A new array is built on each read. Its order must match the numeric values of
        /// AuthDocumentTypes, because SelectedDocumentType converts between list index and enum
        /// value.
        /// </summary>
        public IList<string> DocumentTypes => new string[] { AppResources.Passport, AppResources.DriversLicense, AppResources.IDCard };

        public string SelectedDocumentType
        {
            get
            {
                // The enum value is used as the index, so Passport, DriversLicense and IDCard must
                // be 0, 1 and 2 for the matching text to be returned.
                return DocumentTypes[(int)_SelectedDocumentType];
            }
            set
            {
                // The position of the chosen text in DocumentTypes is cast back to the enum.
                // CanConfirm and ShowDocumentExpiryDate depend on this value, so they are notified
                // too.
                _SelectedDocumentType = (AuthDocumentTypes)DocumentTypes.IndexOf(value);
                NotifyPropertyChanged(nameof(SelectedDocumentType));
                NotifyPropertyChanged(nameof(CanConfirm));
                NotifyPropertyChanged(nameof(ShowDocumentExpiryDate));
            }
        }

        public ProfileVideoAuthImageConfirmVM(Stream photoStream, IDBSingleProfileService dbService, SingleProfile profile, DorveRex.Core.Interfaces.ILogger logger, ProfileAuthConfirmationContract data, int orientation)
        {
            // Photo reads the stored result of FileStorage.CopyStream. The photoStream argument
            // itself is what DoConfirm uploads.
            photoStreamForUI = FileStorage.CopyStream(photoStream);
            Orientation = orientation;
            this.dbService = dbService;
            this.logger = logger;
            // Cancel and Done both only raise Close, and both are disabled while IsSaving is true.
            CancelCommand = new Command(p => Done(), p => !IsSaving);
            DoneCommand = new Command(p => Done(), p => !IsSaving);
            // Confirm needs both a complete form and no upload in progress.
            ConfirmCommand = new Command(p => ConfirmWithLogin(), p => CanConfirm && !IsSaving);
            dbService.GetCurrentUser()
            .ContinueWith(u =>
            {
                // ConfirmText is set only when the user lookup completes. If the lookup faults or
                // is cancelled, it stays unset.
                if (u.Status == TaskStatus.RanToCompletion)
                {
                    ConfirmText = string.Format(AppResources.ProfileVideoAuthImageConfirmText, u.Result.Name, profile.ShortName);
                }
            });
            // Earlier data means a reconfirmation. The setters fill the form and raise their
            // notifications, and then the upload starts right away. reconfirming is later passed
            // along by ConfirmWithLogin.
            if (data != null)
            {
                reconfirming = true;
                // The enum is mapped to its display text and passed through the
                // SelectedDocumentType setter, which maps it back and notifies the dependent
                // properties.
                SelectedDocumentType = DocumentTypes[(int)data.DocumentType];
                DocumentNo = data.DocumentNo;
                DocumentIssueDate = data.DocumentIssueDate;
                DocumentExpiryDate = data.DocumentExpiryDate;
                Comment = data.Comment;
                DoConfirm(data, photoStream);
            }
        }

        private void Done()
        {
            Close?.Invoke();
        }

        private void ConfirmWithLogin()
        {
            // CanConfirm is checked again here because the command's enabled state may not have
            // been refreshed since the fields last changed.
            if (!CanConfirm) return;
            ConfirmWithLoginRequested?.Invoke(new ProfileAuthConfirmationContract 
            {
                DocumentExpiryDate = DocumentExpiryDate,
                DocumentIssueDate = DocumentIssueDate,
                DocumentNo = DocumentNo,
                DocumentType = _SelectedDocumentType,
                Comment = Comment,
                ProfileId = dbService.ProfileId
            }, reconfirming);
        }

        /// <summary>
        /// The main-thread callback that locks the form is queued, and the upload starts without
        /// waiting for it.
        /// </summary>
        private void DoConfirm(ProfileAuthConfirmationContract data, Stream photoStream)
        {
            // Both locals are captured: the upload continuation writes them, and the final
            // main-thread callback reads them.
            bool success = false;
            string errorMessage = null;
            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                StatusInfo = AppResourcesDisplay.UploadingPhoto;
                StatusInfoVisible = true;
                IsSaving = true;
                // The form becomes read-only and the three commands are asked to re-evaluate,
                // which disables them while IsSaving is true.
                IsReadOnly = true;
                ((Command)DoneCommand).CanActionInvalid();
                ((Command)ConfirmCommand).CanActionInvalid();
                ((Command)CancelCommand).CanActionInvalid();
            });
            logger.LogInfo($"Call API SetProfileAuthImageAsync: Start", $"{nameof(DoConfirm)}");
            dbService.SetProfileAuthImageAsync(photoStream, Orientation, data)
            .ContinueWith(task =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    Trace.WriteLine($"Call API SetProfileAuthImageAsync: Face image uploaded for {dbService.ProfileId}");
                    logger.LogInfo($"Call API SetProfileAuthImageAsync: Face image uploaded for {dbService.ProfileId}", $"{nameof(DoConfirm)}");
                    // A completed call counts as a success only when face detection reports
                    // Success. The message built from the result status is kept in either case.
                    success = task.Result.Status == JaltaLin.API.Results.FaceDetectionStatuses.Success;
                    errorMessage = ProfileVideoAuthImageWizardVC.CreateFaceDetectionResultMessage(task.Result.Status, false, task.Result.ErrorMessageKey);
                }
                else
                {
                    // A fault or cancellation gives no result. The exception and inner exception
                    // messages are logged, and a generic upload-failure text is shown.
                    var taskError = $"{task.Exception?.Message} {task.Exception?.InnerException?.Message}";
                    logger.LogError($"Call API SetProfileAuthImageAsync: {task.Status}, exc: {taskError}", $"{nameof(DoConfirm)}");
                    errorMessage = AppResourcesDisplay.FailedToUploadAuthImage;
                }
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // When no error message was produced, the success text is shown.
                    // StatusInfoVisible is left true.
                    StatusInfo = errorMessage ?? AppResourcesDisplay.AuthPhotoSuccessfullyUploaded;
                    // The form stays read-only only after a successful detection, so a failed
                    // upload lets the user edit the fields again.
                    IsReadOnly = success;
                    IsSaving = false;
                    ((Command)ConfirmCommand).CanActionInvalid();
                    ((Command)CancelCommand).CanActionInvalid();
                    ((Command)DoneCommand).CanActionInvalid();
                });
            });
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members
    }
}
