/*
 * Holds the state of a URL entry form: the URL, whether it may be submitted, download progress and
 * a downloading flag, plus submit and cancel commands assigned from outside. Each setter calls
 * OnPropertyChanged with a literal property name only when the value changes.
 */
using CroplandWpf.MVVM;
using System;
using System.Windows.Input;

namespace Valbera.UI.ViewModels
{
    public class UIUrlInputViewModel : ViewModelBase
    {
        private string _url;
		private bool _canSubmit;
		private double _progress;
		private bool _downloading;

		public string Url
        {
            get { return _url; }
            set
            {
                if (_url == value)
                {
                    return;
                }
                _url = value;
                OnPropertyChanged("Url");
            }
        }

		public bool CanSubmit
		{
			get { return _canSubmit; }
			set
			{
				if (_canSubmit == value)
				{
					return;
				}
				_canSubmit = value;
				OnPropertyChanged("CanSubmit");
			}
		}

		public double Progress
		{
			get { return _progress; }
			set
			{
				// The comparison of doubles is exact, so any progress update, however small the
				// difference, still notifies.
				if (_progress == value)
				{
					return;
				}
				_progress = value;
				OnPropertyChanged("Progress");
			}
		}

		public bool Downloading
		{
			get { return _downloading; }
			set
			{
				if (_downloading == value)
				{
					return;
				}
				_downloading = value;
				OnPropertyChanged("Downloading");
			}
		}

		public ICommand OnSubmitUrl { get; set; }

		public ICommand OnCancel { get; set; }
	}
}
