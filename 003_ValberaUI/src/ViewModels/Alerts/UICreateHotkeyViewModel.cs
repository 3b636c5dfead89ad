/*
 * Collects the settings of a hotkey-creation dialog: name, hotkey text, output folder, file
 * extension and whether to run in the agent. Each setter skips unchanged values and raises
 * PropertyChanged with a literal name that must match its property, or bindings will not refresh.
 * The folder-picking command is supplied by whoever builds the view model.
 */
using System.Windows.Input;
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels.Alerts
{
    public class UICreateHotkeyViewModel : ViewModelBase
    {
        private bool _runInAgent;
        private string _name;
        private string _hotkey;
        private string _outputDirectory;
        private string _fileExtension;

        /// <summary>
        /// This property is settable, so the creator assigns it; it stays null until then.
        /// </summary>
        public ICommand OnSelectOutputDirectory { get; set; }

        public bool RunInAgent
        {
            get => _runInAgent;
            set
            {
                if (_runInAgent == value) return;
                _runInAgent = value;
                OnPropertyChanged("RunInAgent");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Hotkey
        {
            get => _hotkey;
            set
            {
                // The hotkey is kept as plain text; nothing here parses or checks it.
                if (_hotkey == value) return;
                _hotkey = value;
                OnPropertyChanged("Hotkey");
            }
        }

        public string OutputDirectory
        {
            get => _outputDirectory;
            set
            {
                if (value == _outputDirectory) return;
                _outputDirectory = value;
                OnPropertyChanged("OutputDirectory");
            }
        }

        public string FileExtension
        {
            get => _fileExtension;
            set
            {
                if (_fileExtension == value) return;
                _fileExtension = value;
                OnPropertyChanged("FileExtension");
            }
        }
    }
}
