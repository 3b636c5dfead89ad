using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CroplandWpf.Attached
{
    /// <summary>
    /// The command run when an item is dropped inside an ItemsControl; its parameter is a
    /// Tuple&lt;ItemsControl, object, int&gt; (control, dragged item, target index).
    /// </summary>
    public static class ItemDropHelper
    {
        public static readonly DependencyProperty ItemDropCommandProperty =
            DependencyProperty.RegisterAttached("ItemDropCommand", typeof(ICommand), typeof(ItemDropHelper), new PropertyMetadata());

        public static ICommand GetItemDropCommand(ItemsControl itemsControl)
        {
            return (ICommand)itemsControl.GetValue(ItemDropCommandProperty);
        }

        public static void SetItemDropCommand(ItemsControl itemsControl, ICommand value)
        {
            itemsControl.SetValue(ItemDropCommandProperty, value);
        }
    }
}
