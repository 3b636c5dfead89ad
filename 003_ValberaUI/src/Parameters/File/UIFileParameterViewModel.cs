/*
 * Holds the chosen file name and an OnSelectFile command that is assigned from outside.
 */
using System.Windows.Input;

namespace Valbera.UI.Parameters.File
{
    public class UIFileParameterViewModel : UIParameterViewModel
    {
        public ICommand OnSelectFile { get; set; }

        private string _fileName;
        public string FileName { get => _fileName; set => Set(ref _fileName, value); }
    }
}
