/*
 * Lists the active trigger folders by path and removes the selected one. The TriggerManager loads
 * its configuration from XML once, in the constructor, before the first list is built. After each
 * remove attempt, the list is rebuilt from the manager's Configs, so each displayed row index
 * matches a position in Configs.
 */
using System.Linq;
using System.Windows;
using CroplandWpf.MVVM;
using Valbera.UI.ViewModels;
using Valbera.UI.Views;

namespace Valbera.UI.Controllers
{
    public class UIManageTriggerFoldersController : IWindowController
    {
        private TriggerManager _manager;
        private UIManageListWindow View { get; }
        private UIManageListViewModel ViewModel { get; }

        public UIManageTriggerFoldersController()
        {
            _manager = new TriggerManager();
            _manager.ReadXml();

            ViewModel = new UIManageListViewModel
            {
                Title = "Active Trigger Folders",
                OnRemove = new DelegateCommand(OnRemoveTrigger)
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

        private void OnRemoveTrigger(object a)
        {
            if (ViewModel.SelectedIndex != -1)
            {
                // The row index is used as the Configs index. This holds because each row is one
                // Configs entry's Path, in order.
                _manager.RemoveTrigger(ViewModel.SelectedIndex);
            }

            _UpdateList();
        }

        /// <summary>
        /// Builds a new collection on every refresh, so the view sees the whole list replaced
        /// rather than edited item by item.
        /// </summary>
        private void _UpdateList()
        {
            ViewModel.List = new System.Collections.ObjectModel.ObservableCollection<string>(
                _manager.Configs.Select(e => e.Path)
            );
        }
    }
}
