/*
 * Holds the text of a command-line script for a dialog, set from the constructor and editable
 * through the Script property.
 */
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels.Alerts
{
    public class UICreateCommandLineScriptViewModel : ViewModelBase
    {
        private string _script;

        public UICreateCommandLineScriptViewModel(string script)
        {
            Script = script;
        }

        public string Script
        {
            get => _script;
            set
            {
                // String == compares contents, so setting equal text raises nothing.
                if (_script == value)
                    return;

                _script = value;
                OnPropertyChanged(nameof(Script));
            }
        }
    }
}
