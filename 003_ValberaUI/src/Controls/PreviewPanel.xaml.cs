using System.Windows.Controls;

namespace Valbera.UI.Controls
{
    /// <summary>
    /// Shows the main window's Preview for the file chosen in FileList.
    /// </summary>
    public partial class PreviewPanel : UserControl
    {
        public PreviewPanel()
        {
            InitializeComponent();
        }
    }
}
