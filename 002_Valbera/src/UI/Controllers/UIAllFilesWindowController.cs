/*
 * Wraps a UIAllFilesWindow whose DataContext is the main window's view model passed in, so the
 * window binds to that same state; GetWindow hands the window to callers of IWindowController.
 */
using CroplandWpf.Components;
using Valbera.UI.ViewModels;
using Valbera.UI.Views;
using System.Windows;

namespace Valbera.UI.Controllers
{    
    class UIAllFilesWindowController : IWindowController
    {
        public UIAllFilesWindow View { get; }

        public Window GetWindow()
        {
            return View;
        }

        public UIAllFilesWindowController(UIMainWindowViewModel viewModel)
        {
            View = new UIAllFilesWindow
            {
                DataContext = viewModel
            };
        }
    }
}
