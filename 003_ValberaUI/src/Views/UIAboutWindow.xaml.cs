/*
 * Code-behind that only loads the window's XAML through InitializeComponent.
 */
using System.Windows;

namespace Valbera.UI.Views
{
    public partial class UIAboutWindow : Window
    {
        public UIAboutWindow()
        {
            InitializeComponent();
        }
    }
}
