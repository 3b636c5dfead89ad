/*
 * Internal contract for objects that provide a WPF Window.
 */
using System.Windows;

namespace Valbera.UI.Controllers
{
    interface IWindowController
    {
        Window GetWindow();
    }
}
