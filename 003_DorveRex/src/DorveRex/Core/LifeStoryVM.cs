/*
 * Loads a profile's life story field values and turns them into display-ready rows grouped under
 * sections, for a page that can jump between sections. RefreshModel starts a chain of
 * continuations: it fetches the field values, then the organization configuration. Only when both
 * succeed are the fields mapped, given a leading default section if needed, filtered and published
 * on the main thread. If either fetch fails, the current page is closed and an error toast is
 * shown. Commands raise the view's events and toggle the section list, while virtual members let
 * subclasses change filtering, ordering, sorting and the default section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using C = Cyvimex;
using Xamarin.Essentials;
using JaltaLin.Contracts;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class LifeStoryVM : ProfileModuleVM<SingleProfile, IDBSingleProfileService>
    {
        public EventHandler ToolbarMoreSelected, GotoSectionClicked, SectionSelected;
        public Action<string> DialPhoneNumber;
        /// <summary>
        /// Both flags are cleared by the go-to-section and section-selected commands before those
        /// commands raise their events.
        /// </summary>
        public bool cancellingSections = false;
        public bool cancelling = false;
        public bool IsReadOnly { get; set; } = true;

        /// <summary>
        /// When true, fields get font size 20 and the generated section header gets 24, and bolding
        /// is off; when false, these sizes are 0.
        /// </summary>
        private bool visibleOnDisplay;
        /// <summary>
        /// Working list filled by GetOrganizationConfigCompleted; it must be a mutable list because
        /// InsertDefaultSectionField inserts at index 0.
        /// </summary>
        private IList<InfoFieldValue> allFields;
        private InfoFieldValue _SelectedSection;
        private bool _SectionListVisible;
        private string _PageTitle = AppResourcesDisplay.LifeStory;
        private bool _IsLoading;

        /// <summary>
        /// The commands created here only raise events and change section-list state; field loading
        /// happens in RefreshModel.
        /// </summary>
        public LifeStoryVM(SingleProfile profile, IDBSingleProfileService dbService, bool visibleOnDisplay) : base(dbService)
        {
            this.dbService = dbService;
            this.Profile = profile;
            this.visibleOnDisplay = visibleOnDisplay;

            MoreToolbarCommand = new C.Command(p =>
            {
                ToolbarMoreSelected?.Invoke(this, EventArgs.Empty);
            });

            GotoSectionCommand = new C.Command(p =>
            {
                cancellingSections = false;
                cancelling = false;
                GotoSectionClicked?.Invoke(this, EventArgs.Empty);
                SectionListVisible = true;
            });

            TapOutsideSectionListCommand = new C.Command(p =>
            {
                SectionListVisible = false;
            });

            // The selection event fires before SelectedSection is assigned, so handlers still read
            // the previous section; the parameter must be an InfoFieldValue or the cast throws.
            SectionSelectedCommand = new C.Command(p =>
            {
                cancellingSections = false;
                cancelling = false;
                SectionListVisible = false;
                SectionSelected?.Invoke(this, EventArgs.Empty);
                SelectedSection = (InfoFieldValue)p;
            });
        }

        public override void RefreshModel()
        {
            // IsLoading is set on the main thread because it notifies bound UI; it is cleared in
            // whichever continuation ends the chain.
            MainThread.BeginInvokeOnMainThread(() => IsLoading = true);
            dbService.GetProfileInfoFieldsValue().ContinueWith(GetInfoFieldsValueCompleted);
        }

        protected virtual IList<InfoFieldValue> FilterTypes(IList<InfoFieldValue> fields)
        {
            return fields;
        }

        protected virtual void GetInfoFieldsValueCompleted(Task<IEnumerable<ProfileInfoFieldValue>> task)
        {
            // On success the organization config is fetched next, and this task is passed along so
            // its field values can be read once the config arrives.
            if (task.Status == TaskStatus.RanToCompletion)
            {
                (dbService as IDBUserService).GetOrganizationConfig().ContinueWith((Task<OrganizationConfigModel> configTask) => GetOrganizationConfigCompleted(configTask, task));
            }
            else if (task.Exception?.InnerExceptions?.Any(e => e is WebExceptionWithStatus exc && exc.ErrorData == ResponseErrorUserData.ProfileDoesNotExist) == true)
            {
                // A ProfileDoesNotExist error anywhere among the inner exceptions closes the page
                // with a not-found toast; any other failure, including cancellation with no
                // exception, gets the generic toast below.
                MainThread.BeginInvokeOnMainThread(() => IsLoading = false);
                ApplicationController.viewLoader.DissmisCurrentPage();
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(Core.AppResources.Error404Message, 3000);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => IsLoading = false);
                ApplicationController.viewLoader.DissmisCurrentPage();
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(Core.AppResources.Failed, 3000);
            }
        }

        private void GetOrganizationConfigCompleted(Task<OrganizationConfigModel> orgSettingsResult, Task<IEnumerable<ProfileInfoFieldValue>> task)
        {
            // Cleared first so loading ends on both the success and failure paths.
            MainThread.BeginInvokeOnMainThread(() => IsLoading = false);

            if (orgSettingsResult.Status == TaskStatus.RanToCompletion)
            {
                OrganizationConfigModel orgSettings = orgSettingsResult.Result;
                allFields = task.Result.Select(f =>
                {
                    var newField = new InfoFieldValue(f);

                    // Dates are reformatted as short dates in the current culture; blank or
                    // unparseable values become null.
                    newField.Value = f.FieldType == FieldTypes.Date ? ParseDateField(f.Value) : f.Value;
                    newField.FontSize = visibleOnDisplay ? 20 : 0;
                    newField.HeaderFontSize = visibleOnDisplay ? 20 : 0;
                    // Only ordinary fields are bold, and only when not shown on a display;
                    // sections and separators never are.
                    newField.IsBold = !visibleOnDisplay && f.FieldType != FieldTypes.Section && f.FieldType != FieldTypes.Separator;
                    // Each order is shifted up by one (0 becomes 1), so a generated default
                    // section can take the order just below the first field.
                    newField.Order = IncreaseSortOrder(f.Order);
                    // Dialing is offered only for phone fields and not when the configuration is
                    // display-only.
                    newField.CanDialPhoneNumber = f.FieldType == FieldTypes.Phone && !Core.Configuration.Current.DisplayOnly;
                    newField.IsReadOnly = IsReadOnly;
                    // A multichoice value such as "a, b" becomes ["a", " b"]; spaces after commas
                    // stay in the items.
                    newField.MultiChoiceValues = (f.FieldType == FieldTypes.Multichoice && !string.IsNullOrEmpty(f.Value)) ? f.Value.Split(',').ToList() : new List<string>();
                    newField.Choices = f.FieldType == FieldTypes.LinearScale ? GetLinearScaleChoices(f) : f.Choices;

                    return newField;
                }).ToList();
                foreach (var field in allFields)
                {
                    if (field.CanDialPhoneNumber)
                    {
                        // Each command captures its own field, so a tap dials that field's country
                        // code followed directly by its number.
                        field.DialPhoneNumberCommand = new C.Command(p =>
                        {
                            DialPhoneNumber?.Invoke(field.PhoneCountryCode + field.PhoneNumber);
                        });
                    }
                    if (field.FieldType == FieldTypes.Address)
                    {
                        // An address value of "true" in any letter case shows the organization's
                        // own address; otherwise the field's stored country code is replaced by
                        // its localized name.
                        if (field.Value?.ToLower() == "true")
                        {
                            field.Street = orgSettings.Street;
                            field.City = orgSettings.City;
                            field.Province = orgSettings.Province;
                            field.Country = GetCountryName(orgSettings.CountryCode);
                        }
                        else
                        {
                            field.Country = GetCountryName(field.Country);
                        }
                    }
                }
                // The default section is added before FilterTypes, so overriding filters see it
                // and may remove it.
                InsertDefaultSectionField();
                allFields = FilterTypes(allFields);
                // Publishing runs on the main thread because Fields, Sections and the button flag
                // feed bound UI.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    SortFieldsAndSections(allFields);
                    NotifyPropertyChanged("Fields", true);
                    NotifyPropertyChanged("Sections", true);
                    NotifyPropertyChanged("GotoSectionBtnVisible", true);
                });
            }
            else
            {
                // IsLoading was already cleared at the top of this method.
                ApplicationController.viewLoader.DissmisCurrentPage();
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(Core.AppResources.Failed, 3000);
            }
        }

        /// <summary>
        /// Assigning the parameter has no effect outside the method; it simply returns order + 1.
        /// </summary>
        protected virtual int IncreaseSortOrder(int order) => order = order + 1;

        protected virtual void SortFieldsAndSections(IList<InfoFieldValue> fields)
        {
            Fields = fields;
            Sections = fields.Where(f => f.FieldType == FieldTypes.Section).ToList();
            // The go-to-section button appears only with two or more sections, counting a
            // generated default one.
            GotoSectionBtnVisible = Sections.Count() > 1;
        }

        protected virtual void InsertDefaultSectionField()
        {
            // Skipped for an empty list. Example: if the first field's stored order is 0, it
            // becomes 1 after mapping, so the inserted section gets order 0 and a fresh random id.
            if (allFields.Any() && allFields.FirstOrDefault()?.FieldType != FieldTypes.Section)
            {
                allFields.Insert(0, new InfoFieldValue
                {
                    FieldType = FieldTypes.Section,
                    FontSize = visibleOnDisplay ? 20 : 0,
                    HeaderFontSize = visibleOnDisplay ? 24 : 0,
                    Name = DefaultSectionName,
                    ProfileInfoFieldId = Guid.NewGuid(),
                    Order = allFields.First().Order - 1,
                    DefaultSection = true,
                });
            }
        }

        private string GetCountryName(string countryCode)
        {
            // Blank codes yield null. Codes are uppercased before the lookup, so "de" and "DE" hit
            // the same resource entry, and a missing entry yields null.
            if (string.IsNullOrWhiteSpace(countryCode)) return null;
            var ci = Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo();
            return DorveRex.Core.LangResources.Countries.Country.ResourceManager.GetString(countryCode.ToUpper(), ci);
        }

        private string ParseDateField(string value)
        {
            string result = null;

            if (string.IsNullOrWhiteSpace(value))
                return result;

            // TryParse uses the current culture, so the same stored string may parse differently
            // under other date formats.
            if (DateTime.TryParse(value, out DateTime resultDate))
            {
                result = resultDate.ToShortDateString();
            }

            return result;
        }

        /// <summary>
        /// Set by SortFieldsAndSections from the mapped list; Sections holds the subset whose type
        /// is Section.
        /// </summary>
        public IList<InfoFieldValue> Fields { get; set; }

        public IEnumerable<InfoFieldValue> Sections { get; set; }

        public IEnumerable<string> SectionNames { get; set; }

        public bool ExcludeSections { get; set; }

        public C.Command CancelCommand { get; set; }

        public C.Command CancelSectionsCommand { get; set; }

        public ICommand MoreToolbarCommand { get; set; }

        public ICommand GotoSectionCommand { get; set; }

        public ICommand TapOutsideSectionListCommand { get; set; }

        public ICommand SectionSelectedCommand { get; set; }

        public string ProfileName { get; set; }

        public InfoFieldValue SelectedSection
        {
            get => _SelectedSection;
            set
            {
                _SelectedSection = value;
                NotifyPropertyChanged("SelectedSection", true);
            }
        }

        public bool GotoSectionBtnVisible { get; set; }

        public bool SectionListVisible
        { 
            get => _SectionListVisible;
            set
            {
                _SectionListVisible = value;
                NotifyPropertyChanged("SectionListVisible", true);
            }
        }

        public string PageTitle
        {
            get => _PageTitle;
            set
            {
                _PageTitle = value;
                NotifyPropertyChanged("PageTitle", true);
            }
        }

        /// <summary>
        /// Name given to the generated leading section.
        /// </summary>
        public virtual string DefaultSectionName => AppResourcesDisplay.LifeStory;

        public virtual bool ProfileDetailsVisible => false;

        /// <summary>
        /// Unlike the other notifying properties here, this one passes false to
        /// NotifyPropertyChanged.
        /// </summary>
        public virtual bool IsLoading
        {
            get => _IsLoading;
            set
            {
                _IsLoading = value;
                NotifyPropertyChanged("IsLoading", false);
            }
        }
        /// <summary>
        /// Builds a linear scale's choices as a comma-separated string of every integer from
        /// MinValue to MaxValue inclusive, defaulting to 0 and 10 when either is unset.
        /// </summary>
        internal static string GetLinearScaleChoices(ProfileInfoFieldValue field)
        {
            var choices = string.Empty;
            var minValue = field.MinValue ?? 0;
            var maxValue = field.MaxValue ?? 10;
            for (int i = minValue; i <= maxValue; i++)
            {
                choices += $"{i},";
            }
            // Drops the comma added by the loop's last pass. Example: with min 1 and max 3 the
            // loop builds "1,2,3,", which becomes "1,2,3".
            choices = choices.Remove(choices.Length - 1);
            return choices;
        }
    }
}
