/*
 * Backs a dialog for naming a command-line alias that converts one extension to another, keeping a
 * shortened Name and a preview command line built from it.
 */
using System;
using CroplandWpf.MVVM;
using Valbera.Integration.Utils;

namespace Valbera.UI.ViewModels.Alerts
{
    public class UICreateCommandLineAliasViewModel : ViewModelBase
    {
        private readonly string _fromExtension;
        private readonly string _toExtension;
        private string _name;

        public UICreateCommandLineAliasViewModel(string fromExtension,string toExtension,string command)
        {
            _fromExtension = fromExtension;
            _toExtension = toExtension;
            Name = command;
        }

        public string Name
        {
            get => _name;
            set
            {
                // The value is cut to at most 50 characters before FriendlyUrl runs; a null value
                // throws here, so the constructor's command must not be null.
                var newValue = value.Substring(0, Math.Min(value.Length, 50)).FriendlyUrl(allowAmpersand: false);
                // The comparison runs after the transformation, so input that maps to the current
                // name raises nothing.
                if (_name == newValue)
                    return;

                _name = newValue;

                OnPropertyChanged("Name");
                OnPropertyChanged("CliExample");
            }
        }

        /// <summary>
        /// For example, Name 'resize-' with extensions png and jpg gives '&gt;resize -i file.png -o
        /// file.jpg'; every trailing hyphen is trimmed.
        /// </summary>
        public string CliExample => ">" + Name.TrimEnd('-') + " -i file." + _fromExtension + " -o file." + _toExtension;
    }
}
