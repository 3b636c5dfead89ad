/*
 * Collects paths typed into a window, one per line, and passes them to a callback supplied by the
 * caller. A PropertyChanged handler enables the load button only while the Lines text is
 * non-empty. The load command splits the text into trimmed non-empty lines, awaits the callback,
 * and then closes the window.
 */
using CroplandWpf.MVVM;
using Valbera.UI.ViewModels;
using Valbera.UI.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Valbera.UI.Controllers
{
    public class UIPathInputController : IWindowController
    {
        private readonly Func<string[], Task> _onLoad;

        private UIPathInputWindow View { get; }

        public Window GetWindow()
        {
            return View;
        }

        private UIPathInputViewModel ViewModel { get; }

        public UIPathInputController(Func<string[], Task> onLoad)
        {
            _onLoad = onLoad;

            ViewModel = new UIPathInputViewModel
            {
                OnLoad = new AsyncDelegateCommand(OnLoad)
            };
            ViewModel.PropertyChanged += (sender, e) => {
                if (e.PropertyName == "Lines")
                {
                    // When Lines is null, the lifted comparison gives false, so the button stays
                    // disabled.
                    ViewModel.LoadButtonEnabled = ViewModel.Lines?.Length > 0;
                }
            };

            View = new UIPathInputWindow
            {
                DataContext = ViewModel
            };
        }

        private async Task OnLoad(object a)
        {
            try
            {
                // Trim also removes the '\r' left over from Windows line endings. For example,
                // "C:\a\r\n\r\n  C:\b " becomes ["C:\a", "C:\b"].
                var lines = ViewModel.Lines.Split('\n').Select(e => e.Trim()).Where(e => !string.IsNullOrEmpty(e)).ToArray();
                await _onLoad.Invoke(lines);
            }
            finally
            {
                // The window closes even if the callback throws. The exception still propagates
                // after the close.
                View.Close();
            }
        }
    }
}
