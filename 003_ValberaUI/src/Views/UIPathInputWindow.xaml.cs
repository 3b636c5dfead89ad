/*
 * The constructor just runs InitializeComponent to load the XAML.
 */
using System.Windows;

namespace Valbera.UI.Views
{
    public partial class UIPathInputWindow : Window
    {
        public UIPathInputWindow()
        {
            InitializeComponent();
        }
    }
}
