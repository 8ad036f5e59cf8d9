/*
 * Extends a profile info field value with editing and display settings for a form, copied from the
 * stored field by the second constructor. None of the added properties raise notifications
 * themselves. NotifyPropertyChanged is public so other code can announce changes.
 */
using DorveRex.Core.LocalModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class InfoFieldValue : ProfileInfoFieldValue, INotifyPropertyChanged
    {
        public InfoFieldValue() : base()
        { }

        public InfoFieldValue(ProfileInfoFieldValue field)
        : this()
        {
            ModelHelper.CopySimpleProperties(field, this);
        }
        
        public float FontSize { get; set; }
        public float HeaderFontSize { get; set; }
        public bool CanDialPhoneNumber { get; set; }
        public ICommand DialPhoneNumberCommand { get; set; }
        public bool IsReadOnly { get; set; }
        public IList<string> MultiChoiceValues { get; set; }
        public string SectionName { get; set; }
        public bool DefaultSection { get; set; }
        public bool Modified { get;set;}
        public bool IsBold { get;set;}
        /// <summary>
        /// Hides the base PhoneType with a localized label built from PhoneTypeValue. Any value
        /// outside Mobile, Home and Work falls back to the Mobile label, and the property is
        /// read-only here.
        /// </summary>
        public new string PhoneType
        {
            get
            {
                var pt = (JaltaLin.Contracts.PhoneType)PhoneTypeValue;
                switch (pt)
                {
                    case JaltaLin.Contracts.PhoneType.Mobile:
                        return AppResources.Mobile;
                    case JaltaLin.Contracts.PhoneType.Home:
                        return AppResources.Home;
                    case JaltaLin.Contracts.PhoneType.Work:
                        return AppResources.Work;
                    default:
                        return AppResources.Mobile;
                }
            }
        }

        public void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler) { handler(this, new PropertyChangedEventArgs(propertyName)); }        
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
