/*
 * Holds the display texts, type, recurrence image and target profile of one message shown in the
 * UI. Only RecurenceImage raises PropertyChanged when it changes; the other properties are set
 * without notification.
 */
using System;
using JaltaLin.Contracts;
using System.ComponentModel;
using Cyvimex.Common.Video;

namespace DorveRex.Core
{
    public class MessageVM
    {
        public Guid ID { get; set; }
        public string Message { get; set; }
        public string ValidityText { get; set; }
        public string DateText { get; set; }
        public string TimeText { get; set; }
        public string RepetitionText { get; set; }
        public MessageType Type { get; set; }

        string _RecurenceImage;
        public string RecurenceImage
        {
            get { return _RecurenceImage; }
            set
            {
                if (_RecurenceImage != value)
                {
                    _RecurenceImage = value;
                    NotifyPropertyChanged("RecurenceImage");
                }
            }

        }

        public SingleProfile ForProfile { get; internal set; }

        /// <summary>
        /// Returns the message text, so a list that displays items by their string form shows it.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Returns without doing anything when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
