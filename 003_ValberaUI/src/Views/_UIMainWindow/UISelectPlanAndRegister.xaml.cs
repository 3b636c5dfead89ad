using System.Windows.Controls;

namespace Valbera.UI.Views._UIMainWindow
{
    /// <summary>
    /// Plan selection, sign-up, purchase and activation views, shown inside the main window.
    /// </summary>
    public partial class UISelectPlanAndRegister : UserControl
    {
        public UISelectPlanAndRegister()
        {
            InitializeComponent();
        }
    }
}
