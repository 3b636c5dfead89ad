/*
 * Only loads its XAML; the window adds no code of its own.
 */
using System.Windows;

namespace Valbera.UI.Views
{
    public partial class UIManageListWindow : Window
    {
        public UIManageListWindow()
        {
            InitializeComponent();
        }
    }
}
