/*
 * Code-behind for the parameters panel, whose only logic maps GoToPage raised inside it to
 * Process.Start with the command's string parameter.
 */
using System;
using System.CodeDom;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valbera.UI.Views._UIMainWindow
{
    /// <summary>
    /// Interaction logic for UIParameters.xaml
    /// </summary>
    public partial class UIParameters : UserControl
    {
        public UIParameters()
        {
            InitializeComponent();
            CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage,
                                                   (sender, e) => Process.Start((String) e.Parameter)));
        }
    }
}
