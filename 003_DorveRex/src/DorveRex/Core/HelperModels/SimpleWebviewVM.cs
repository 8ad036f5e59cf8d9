using System;
using System.ComponentModel;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core.HelperModels
{
    /// <summary>
    /// Model of the in-app web page: the address to show, its title, and the close button that
    /// runs the caller's close action.
    /// </summary>
    public class SimpleWebviewVM : INotifyPropertyChanged
    {
        string _Title;
        string _UrlLink;

        public SimpleWebviewVM(Action closeAction)
        {
            CloselCommand = new Command(p => closeAction?.Invoke());
        }

        public string Title
        {
            get => _Title;
            set { _Title = value; NotifyPropertyChanged(nameof(Title)); }
        }

        public string UrlLink
        {
            get => _UrlLink;
            set { _UrlLink = value; NotifyPropertyChanged(nameof(UrlLink)); }
        }

        public ICommand CloselCommand { get; }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
