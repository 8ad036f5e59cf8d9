/*
 * Loads one profile through the database service, caches it and exposes its fields as read-only
 * display text for the basic-info page. RefreshModel starts the load, and the completion handler
 * moves onto the main thread. There it stores the model, requests a photo when there is one,
 * raises change notifications for every derived property and then asks for the basic-info fields.
 * A profile-does-not-exist error closes the page and shows a toast, while any other failure goes
 * straight to loading the fields. The display properties are recomputed on every read, so they
 * stay null or empty until a model arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JaltaLin.Contracts;
using DorveRex.Core.LocalModel;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LangResources.Countries;
using System.Linq;

namespace DorveRex.Core
{
    public class BasicInfoVM : LifeStoryVM
    {
        public BasicInfoVM(SingleProfile profile, IDBSingleProfileService dbService, bool visibleOnDisplay) : base(profile, dbService, visibleOnDisplay) 
        {
            PageTitle = AppResources.BasicInfo;
        }

        public override void RefreshModel()
        {
            // ContinueWith runs the handler whether the load succeeded, faulted or was canceled,
            // so the handler checks Status itself.
            dbService.GetProfileAsync(Profile.Id).ContinueWith(GetProfileAsyncCompleted);
        }

        void GetProfileAsyncCompleted(Task<ProfileModel> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                // The model is assigned inside this main-thread callback, so the getters that
                // bindings call read it on the same thread that raises the notifications.
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    profileModel = task.Result;
                    // A photo is requested only when the profile reports an image and location is
                    // not missing; otherwise Photo keeps its value and the embedded image stays.
                    // The stream factory waits on GetProfileImageDataAsync when it is invoked.
                    if (task.Result.HasImage && !task.Result.MissingLocation)
                        Photo = ImageUtility.GlobalInstance.ImageSourceFromStream(()=> { return dbService.GetProfileImageDataAsync().Result; });
                    
                    // Every property here is computed from profileModel, including the Is*Visible
                    // flags, so a new derived property must be added to this list or the UI keeps
                    // showing its old value.
                    NotifyPropertyChanged(nameof(FirstName), true);
                    NotifyPropertyChanged(nameof(MiddleName), true);
                    NotifyPropertyChanged(nameof(LastName), true);
                    NotifyPropertyChanged(nameof(ShortName), true);
                    NotifyPropertyChanged(nameof(Location), true);
                    NotifyPropertyChanged(nameof(PersonalIDNumber), true);
                    NotifyPropertyChanged(nameof(VideoAuthenticationLevelName), true);
                    NotifyPropertyChanged(nameof(InstitutionProfile), true);
                    NotifyPropertyChanged(nameof(Address), true);
                    NotifyPropertyChanged(nameof(IsAddressVisible), true);
                    NotifyPropertyChanged(nameof(Gender), true);
                    NotifyPropertyChanged(nameof(IsGenderVisible), true);
                    NotifyPropertyChanged(nameof(Citizenship), true);
                    NotifyPropertyChanged(nameof(IsCitizenshipVisible), true);

                    // The fields are requested only after the model is stored, so this chain
                    // always runs in order: profile, then fields.
                    dbService.GetBasicInfoFields().ContinueWith(GetInfoFieldsValueCompleted);
                });
                return;
            }

            // The comparison with true turns the null from the null-conditional chain into false.
            // This covers a load that completed with a null result and has no exception.
            if (task.Exception?.InnerExceptions?.Any(ex => ex is WebExceptionWithStatus web && web.ErrorData == ResponseErrorUserData.ProfileDoesNotExist) == true)
            {
                ApplicationController.viewLoader.DissmisCurrentPage();
                UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
            }
            else
                dbService.GetBasicInfoFields().ContinueWith(GetInfoFieldsValueCompleted);
        }

        object _Photo;
        public object Photo
        {
            get { return _Photo; }

            set
            {
                // On object this is a reference comparison. A non-null photo clears EmbeddedPhoto,
                // and setting null back does not restore it.
                if (_Photo != value)
                {
                    _Photo = value;
                    if (_Photo != null)
                        EmbeddedPhoto = null;
                    NotifyPropertyChanged(nameof(Photo), true);
                }
            }
        }

        /// <summary>
        /// Default embedded image path, shown until a real photo is set.
        /// </summary>
        public string _EmbeddedPhoto = "DorveRex.XForms.Images.ProfileScreen.png";
        public string EmbeddedPhoto
        {
            get { return _EmbeddedPhoto; }

            set
            {
                if (_EmbeddedPhoto != value)
                {
                    _EmbeddedPhoto = value;
                    NotifyPropertyChanged(nameof(EmbeddedPhoto), false);
                }
            }
        }

        ProfileModel profileModel;

        public string FirstName => profileModel?.FirstName;
        public string MiddleName => profileModel?.MiddleName;
        public string LastName => profileModel?.LastName;
        public string ShortName => profileModel?.ShortName;
        public string PersonalIDNumber => profileModel?.PersonalIDNumber;
        public string Location => profileModel?.Unit;
        public string Address
        {
            get
            {
                // Blank parts are skipped, so a street of "1 Main St", an empty city, no province
                // and code "se" give "1 Main St, " followed by the localized name for "SE". If
                // every part is empty the result is "", which hides the address.
                var addressParts = new List<string>();

                if (!string.IsNullOrEmpty(profileModel?.Street))
                    addressParts.Add(profileModel?.Street); 

                if (!string.IsNullOrEmpty(profileModel?.City))
                    addressParts.Add(profileModel?.City);

                if (!string.IsNullOrEmpty(profileModel?.Province))
                    addressParts.Add(profileModel?.Province);

                if (!string.IsNullOrEmpty(profileModel?.CountryCode))
                    addressParts.Add(GetCountryName(profileModel?.CountryCode));

                return string.Join(", ", addressParts);
            }
        }

        public string Gender
        {
            get
            {
                // A null model or a value not listed here yields an empty string, which makes
                // IsGenderVisible false.
                switch (profileModel?.Gender)
                {
                    case Genders.Other: return AppResources.Gender_Other;
                    case Genders.Male: return AppResources.Gender_Male;
                    case Genders.Female: return AppResources.Gender_Female;
                }

                return string.Empty;
            }
        }

        public string Citizenship => GetCountryName(profileModel?.Citizenship);

        public bool IsAddressVisible => !string.IsNullOrEmpty(Address);
        public bool IsGenderVisible => !string.IsNullOrEmpty(Gender);
        public bool IsCitizenshipVisible => !string.IsNullOrEmpty(Citizenship);
        public override string DefaultSectionName => AppResources.BasicInfo;

        public override bool ProfileDetailsVisible => true;

        /// <summary>
        /// Authentication counts as needed only for an institution profile whose flag is true. The
        /// profile's own level takes precedence, and the organization's level is used only when the
        /// profile's level is null.
        /// </summary>
        public string VideoAuthenticationLevelName => GetVideoAuthenticationLevelName(profileModel?.InstitutionProfile == true && profileModel?.VideoCallNeedsAuthentication == true, profileModel?.VideoAuthenticationLevel ?? profileModel?.OrganizationVideoAuthenticationLevel);
        public bool InstitutionProfile => profileModel?.InstitutionProfile ?? false;

        private string GetVideoAuthenticationLevelName(bool needsAuthentication, VideoAuthenticationLevels? videoAuthenticationLevel)
        {
            if (needsAuthentication == false)
                return AppResources.VideoAuthenticationLevel_NoAuthentication;

            // With no level on either the profile or the organization, the organization-default
            // text is shown. Enum values not handled below return null.
            if (videoAuthenticationLevel == null)
                return AppResources.VideoAuthenticationLevel_OrganizationDefault;

            switch (videoAuthenticationLevel.Value)
            {
                case VideoAuthenticationLevels.Level4: return AppResources.VideoAuthenticationLevel_Level4;
                case VideoAuthenticationLevels.FaceRecognition: return AppResources.VideoAuthenticationLevel_FaceRecognition;
                case VideoAuthenticationLevels.EmployeeVerification: return AppResources.VideoAuthenticationLevel_EmployeeVerification;
                case VideoAuthenticationLevels.Exempt: return AppResources.VideoAuthenticationLevel_Exempt;
            }

            return null;
        }

        private string GetCountryName(string countryCode)
        {
            // A null or blank code yields null, so Citizenship hides itself through
            // IsCitizenshipVisible.
            if (string.IsNullOrWhiteSpace(countryCode))
                return null;

            var cultureInfo = Localize.GlobalInstance.GetCurrentCultureInfo();
            // The code is upper-cased so that "se" and "SE" find the same resource key, looked up
            // in the current culture.
            return Country.ResourceManager.GetString(countryCode.ToUpper(), cultureInfo);
        }
    }
}
