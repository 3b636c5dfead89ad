/*
 * Shows the installed command-line aliases in a list window and lets the user remove the selected
 * one. The constructor builds the view model and window, binds the remove command, and fills the
 * list. After every remove attempt, the list is reloaded from CliAliasManager, so the window and
 * _aliases match the current set of aliases.
 */
using System.Collections.Generic;
using System.Windows;
using CroplandWpf.MVVM;
using Valbera.Core;
using Valbera.UI.ViewModels;
using Valbera.UI.Views;

namespace Valbera.UI.Controllers
{
    public class UIManageCommandLineAliasController : IWindowController
    {
        /// <summary>
        /// This holds the same order as the displayed list, so the view model's SelectedIndex maps
        /// directly to an alias name.
        /// </summary>
        private List<string> _aliases;
        private UIManageListWindow View { get; }
        private UIManageListViewModel ViewModel { get; }

        public UIManageCommandLineAliasController()
        {
            ViewModel = new UIManageListViewModel
            {
                Title = "Installed Command Line Aliases",
                OnRemove = new DelegateCommand(OnRemoveAlias)
            };
            View = new UIManageListWindow
            {
                DataContext = ViewModel
            };

            _UpdateList();
        }

        public Window GetWindow()
        {
            return View;
        }

        private void OnRemoveAlias(object a)
        {
            // A SelectedIndex of -1 means nothing is selected. In that case nothing is removed,
            // but the list is still reloaded.
            if (ViewModel.SelectedIndex != -1)
            {
                CliAliasManager.RemoveAlias(_aliases[ViewModel.SelectedIndex]);
            }

            _UpdateList();
        }

        private void _UpdateList()
        {
            _aliases = CliAliasManager.GetAliases();
            ViewModel.List = new System.Collections.ObjectModel.ObservableCollection<string>(_aliases);
        }
    }
}
