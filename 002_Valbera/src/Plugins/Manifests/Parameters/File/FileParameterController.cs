/*
 * Links a file-path parameter to its view model. The view can also pick a file through a command
 * that opens a single-selection open-file dialog, using the dialog filter and title stored on the
 * parameter.
 */
using Valbera.Core.Plugins.Manifests.Parameters.File;
using Valbera.UI.Parameters.File;
using Microsoft.Win32;

namespace Valbera.Plugins.Manifests.Parameters.File
{
    public class FileParameterController : ParameterController<FileParameter, UIFileParameterViewModel>
    {
        public FileParameterController(FileParameter parameter)
            : base(parameter)
        {
        }

        protected override UIFileParameterViewModel CreateModel()
        {
            // The model gets a command bound to OnSelectFile, so the view can open the dialog
            // without knowing about the parameter.
            return new UIFileParameterViewModel()
            {
                OnSelectFile = new CroplandWpf.MVVM.DelegateCommand(OnSelectFile)
            };
        }

        private void OnSelectFile(object args)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Multiselect = false,
                Filter      = Parameter.DialogFilter,
                Title       = Parameter.DialogTitle
            };

            // ShowDialog returns a nullable bool that is true only when the user confirms.
            // Cancelling or closing the dialog leaves the parameter as it was.
            if (openFileDialog.ShowDialog() == true)
            {
                Parameter.FileName = openFileDialog.FileName;
                // The chosen path goes straight into the parameter, and the model is then
                // refreshed from it so the view shows the new file name.
                this.SetModelFromParameter();
            }
        }

        protected override void SetModelFromParameter()
        {
            base.SetModelFromParameter();

            this.Model.FileName = Parameter.FileName;
        }

        protected override void OnModelPropertyChanged(string property)
        {
            if (property == "FileName")
            {
                Parameter.FileName = this.Model.FileName;
                OnValueChanged(Parameter.FileName);
            }
        }
    }
}
