using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core.HelperModels
{
    /// <summary>
    /// One tag in a tag list or tag filter. Ticking the check box (TagChecked) changes Selected and
    /// tells the owner through TagSelected with the tag itself as sender.
    /// </summary>
    public class TagVM : INotifyPropertyChanged
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public object Color { get; set; }
        public int? ColorValue { get; set; }
        public bool Global { get; set; }
        public bool Enabled { get; set; }
        public bool CanEdit { get; set; }
        public bool IsSeparator { get; set; }
        public bool SingleSelectionMode { get; set; }
        public bool EventTag { get; set; }
        public bool JournalTag { get; set; }
        public bool ProfileTag { get; set; }

        public EventHandler<TagVM> TagSelected;

        bool _Selected;
        /// <summary>
        /// Setting this from code does not call TagSelected.
        /// </summary>
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                if (_Selected != value)
                {
                    _Selected = value;
                    NotifyPropertyChanged(nameof(Selected));
                    NotifyPropertyChanged(nameof(TagChecked));
                }
            }
        }

        /// <summary>
        /// Bound to the check box: a change by the user is passed on to TagSelected.
        /// </summary>
        public bool TagChecked
        {
            get { return Selected; }
            set
            {
                if (Selected != value)
                {
                    Selected = value;
                    TagSelected?.Invoke(this, this);
                }
            }
        }

        /// <summary>
        /// Tags of a kind are offered when the list holds a real tag (not the All entry or a
        /// separator) and, for organisation users, when the organisation has that kind switched on.
        /// </summary>
        public static bool TagsEnabled(OrganizationConfigModel config, TagType type, IEnumerable<TagVM> tags, bool organizationUser)
        {
            if (tags == null || !tags.Any(t => t.Id != Guid.Empty && !t.IsSeparator))
                return false;
            if (!organizationUser)
                return true;
            if (config == null)
                return false;
            switch (type)
            {
                case TagType.JournalTag:
                    return config.HasJournalTags;
                case TagType.ProfileTag:
                    return config.HasProfileTags;
                default:
                    return true;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
