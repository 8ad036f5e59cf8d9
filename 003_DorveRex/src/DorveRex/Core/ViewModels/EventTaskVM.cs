using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using JaltaLin.Contracts;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core.ViewModels
{
	/// <summary>
	/// One task of an event as a row: its title, its status text (Done, Checked or NotDone, taken
	/// from the task when made) and the remarks the carer writes for it.
	/// </summary>
	public class EventTaskVM : INotifyPropertyChanged
	{
		public EventInfoTaskContract Model { get; }

		public ICommand ClearRemarksCommand { get; }

		public EventTaskVM(EventInfoTaskContract model)
		{
			Model = model;
			_Status = model.Done ? AppResources.Done : model.Checked ? AppResources.Checked : AppResources.NotDone;
			ClearRemarksCommand = new Cyvimex.Command(p => Remarks = string.Empty);
		}

		public string Title => Model.Title;

		public bool HasInfoCard => Model.InfoCardId != null;

		string _Status;
		public string Status
		{
			get { return _Status; }
			set
			{
				if (_Status != value)
				{
					_Status = value;
					NotifyPropertyChanged();
					NotifyPropertyChanged(nameof(Background));
				}
			}
		}

		/// <summary>
		/// Row colour by status: done green, checked lime, otherwise none; EventTasksPage sets it to
		/// highlight the tapped row and to clear the others.
		/// </summary>
		object _Background;
		public object Background
		{
			get { return _Background ?? (Model.Done ? Drawing.GlobalInstance.ColorGreen : Model.Checked ? Drawing.GlobalInstance.ColorLime : Drawing.GlobalInstance.ColorTransparent); }
			set { _Background = value; NotifyPropertyChanged(); }
		}

		string _Remarks;
		public string Remarks
		{
			get { return _Remarks; }
			set
			{
				if (_Remarks != value)
				{
					_Remarks = value;
					NotifyPropertyChanged();
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
