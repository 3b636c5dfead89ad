using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Valbera
{
    /// <summary>
    /// Checks that a hotkey text such as "CTRL + SHIFT + F5" parses as the agent parses it and is
    /// free to register system-wide.
    /// </summary>
    public static class HotkeyVerifier
    {
        private const int Id = 0xB0FF;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public static bool Verify(string hotkey)
        {
            try
            {
                var gesture = (KeyGesture)new KeyGestureConverter().ConvertFrom(hotkey);
                if (gesture == null || gesture.Modifiers == ModifierKeys.None)
                    return false;
                if (!RegisterHotKey(IntPtr.Zero, Id, (uint)gesture.Modifiers, (uint)KeyInterop.VirtualKeyFromKey(gesture.Key)))
                    return false;
                UnregisterHotKey(IntPtr.Zero, Id);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
