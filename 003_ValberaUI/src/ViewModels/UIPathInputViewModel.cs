/*
 * Holds entered path text under Lines, a flag for the load button and the load command. Each
 * setter notifies only on a change.
 */
using System.Windows.Input;
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels
{
	public class UIPathInputViewModel : ViewModelBase
	{
		private string _line;
		private bool _loadButtonEnabled;

		public string Lines
		{
			get { return _line; }
			set
			{
				if (_line == value)
				{
					return;
				}
				_line = value;
				// Notifications use literal names, so renaming a property requires updating its
				// string.
				OnPropertyChanged("Lines");
			}
		}

		public bool LoadButtonEnabled
		{
			get { return _loadButtonEnabled; }
			set
			{
				if (_loadButtonEnabled == value)
				{
					return;
				}
				_loadButtonEnabled = value;
				OnPropertyChanged("LoadButtonEnabled");
			}
		}

		public ICommand OnLoad { get; set; }
	}
}
