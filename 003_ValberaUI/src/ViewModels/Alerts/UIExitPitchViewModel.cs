/*
 * Holds three display strings (skills, file types and a command) for a view, each raising
 * PropertyChanged when a different value is set.
 */
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels.Alerts
{
    public class UIExitPitchViewModel : ViewModelBase
    {
        private string _skills;
        private string _fileTypes;
        private string _command;

        public string Skills
        {
            get => _skills;
            set
            {
                if (value == _skills) return;
                _skills = value;
                OnPropertyChanged("Skills");
            }
        }

        public string FileTypes
        {
            get => _fileTypes;
            set
            {
                if (value == _fileTypes) return;
                _fileTypes = value;
                OnPropertyChanged("FileTypes");
            }
        }

        public string Command
        {
            get => _command;
            set
            {
                // Strings compare by content, so setting equal text again raises no notification.
                if (value == _command) return;
                _command = value;
                OnPropertyChanged("Command");
            }
        }
    }
}
