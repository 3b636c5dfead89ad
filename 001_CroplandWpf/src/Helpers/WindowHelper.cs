using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace CroplandWpf.Helpers
{
    public static class WindowHelper
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// A close asked for by the user (title-bar button, Alt+F4, taskbar) runs command with the
        /// window as parameter instead of closing; the command closes the window itself with
        /// Close(), which is not intercepted.
        /// </summary>
        public static void SetCloseRequestCommand(Window window, ICommand command)
        {
            window.SourceInitialized += (sender, args) =>
            {
                HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(
                    (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                    {
                        if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_CLOSE)
                        {
                            handled = true;
                            command.Execute(window);
                        }
                        return IntPtr.Zero;
                    });
            };
        }
    }
}
