/*
 * Collects the settings of a trigger-folder dialog: a name, a parent folder, an output folder, a
 * file extension and a run-in-agent flag. Two commands, both set from outside, let the view pick
 * the parent and output folders. Setters skip equal values and notify under literal names that
 * must match their properties.
 */
using System.Windows.Input;
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels.Alerts
{
    public class UICreateTriggerFolderViewModel : ViewModelBase
    {
        private bool _runInAgent;
        private string _name;
        private string _parentFolder;
        private string _outputDirectory;
        private string _fileExtension;

        public ICommand OnSelectOutputDirectory { get; set; }
        /// <summary>
        /// Like OnSelectOutputDirectory, this command is null until the creator assigns it.
        /// </summary>
        public ICommand OnSelectParentFolder { get; set; }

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

        public string ParentFolder
        {
            get => _parentFolder;
            set
            {
                // The folder is stored as given; no path check is done here.
                if (_parentFolder == value) return;
                _parentFolder = value;
                OnPropertyChanged("ParentFolder");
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
