using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    /// <summary>
    /// Single-choice tag list for a filter. The first entry is "All" (empty Id). Picking a tag, or
    /// cancelling, reports the chosen tag through OnFiltersChanged.
    /// </summary>
    public class TagFilterVM : INotifyPropertyChanged
    {
        public event Action<TagVM> OnFiltersChanged;

        public Cyvimex.Command TagClickedCommand { get; set; }
        public Cyvimex.Command CancelCommand { get; set; }

        private readonly Guid? profileId;
        private readonly IDBUserService dbService;

        public TagFilterVM(Guid? profileId, IDBUserService dbService)
        {
            this.profileId = profileId;
            this.dbService = dbService;
            TagList = new List<TagVM> { CreateAllTag() };

            TagClickedCommand = new Cyvimex.Command(p => TagSelected(this, (TagVM)p), p => p is TagVM tag && !tag.IsSeparator);
            // Leaves the choice as it was.
            CancelCommand = new Cyvimex.Command(p => OnFiltersChanged?.Invoke(SelectedTag));
        }

        IList<TagVM> _TagList;
        public IList<TagVM> TagList
        {
            get { return _TagList; }
            private set
            {
                _TagList = value;
                NotifyPropertyChanged(nameof(TagList));
            }
        }

        public TagVM SelectedTag => TagList?.FirstOrDefault(t => t.Selected);

        /// <summary>
        /// Loads the tags of the kinds asked for: customFilterTagEnabled picks journal tags,
        /// serviceTagEnabled profile tags and locationTagEnabled event tags; a null kind is not
        /// asked for. onInitialized runs once the list is in place.
        /// </summary>
        public void Initialize(bool? customFilterTagEnabled, bool? serviceTagEnabled, bool? locationTagEnabled, Action onInitialized)
        {
            dbService.GetTagsAsync(profileId).ContinueWith(task =>
            {
                var list = new List<TagVM> { CreateAllTag() };
                if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
                {
                    list.AddRange(task.Result
                        .Where(t => (customFilterTagEnabled == true && t.JournalTag)
                                 || (serviceTagEnabled == true && t.ProfileTag)
                                 || (locationTagEnabled == true && t.EventTag))
                        .Select(CreateTag)
                        .OrderByDescending(t => t.Global).ThenBy(t => t.Name));
                }
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    TagList = list;
                    onInitialized?.Invoke();
                });
            });
        }

        TagVM CreateAllTag()
        {
            return new TagVM { Id = Guid.Empty, Name = AppResources.All, Enabled = true, CanEdit = true, Selected = true, SingleSelectionMode = true, TagSelected = TagSelected };
        }

        TagVM CreateTag(TagModel el)
        {
            return new TagVM
            {
                Id = el.Id,
                Name = CultureSettings.GetTagName(el.ResourceKey, el.Name),
                Global = !string.IsNullOrWhiteSpace(el.ResourceKey),
                Enabled = true,
                CanEdit = true,
                Color = el.Color == null ? Dependentor.Drawing.GlobalInstance.ColorTransparent : Dependentor.Drawing.GlobalInstance.ColorFromUint((uint)(0xff000000 + el.Color)),
                ColorValue = el.Color,
                EventTag = el.EventTag,
                JournalTag = el.JournalTag,
                ProfileTag = el.ProfileTag,
                TagSelected = TagSelected
            };
        }

        /// <summary>
        /// Only one tag is chosen at a time; the choice is reported at once.
        /// </summary>
        void TagSelected(object sender, TagVM tag)
        {
            foreach (var t in TagList)
                t.Selected = t == tag;
            OnFiltersChanged?.Invoke(tag);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
