/*
 * No logic beyond loading the window's XAML in the constructor.
 */
using System.Windows;

namespace Valbera.UI.Views
{
    public partial class UIUrlInputWindow : Window
    {
        public UIUrlInputWindow()
        {
            InitializeComponent();
        }
    }
}
