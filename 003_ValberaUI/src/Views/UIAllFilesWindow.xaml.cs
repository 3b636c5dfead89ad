/*
 * Code-behind for a window whose data grid lets the user reorder files by dragging rows and delete
 * the selected files. A left-button press records the row under the mouse in rowIndex and starts a
 * move drag with that row's item. A drop on the grid then moves the item in the view model's
 * InputFiles from rowIndex to the row under the drop point. rowIndex returns to -1 once the drag
 * ends, so drops that did not start from this grid are ignored. Hit-testing walks the grid's
 * generated row containers and checks the mouse position against each row's bounds.
 */
using Valbera.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Valbera.UI.Views
{
    /// <summary>
    /// Logique d'interaction pour UIAllFilesWindow.xaml
    /// </summary>
    public partial class UIAllFilesWindow : Window
    {
        /// <summary>
        /// -1 means no drag from a row of this grid is under way; Drop then ignores the drag.
        /// </summary>
        int rowIndex = -1;

        public UIAllFilesWindow()
        {
            InitializeComponent();
            DataGridAllFiles.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(DatagridAllFiles_PreviewMouseLeftButtonDown);
            DataGridAllFiles.Drop += new DragEventHandler(DatagridAllFiles_Drop);

        }

        private void DatagridAllFiles_Drop(object sender,DragEventArgs e)
        {
            if (rowIndex < 0)
                return;

            int index = this.GetCurrentRowIndex(e.GetPosition);
            if (index < 0)
                return;
            if (index == rowIndex)
                return;
            // The grid's last row is refused as a target; a message box reports it and nothing
            // moves.
            if (index == DataGridAllFiles.Items.Count - 1)
            {
                MessageBox.Show("This row-index cannot be drop");
                return;
            }
            // Removing before inserting means a row dragged downward lands at the target index;
            // for example, moving index 1 to 3 in [a,b,c,d,e] gives [a,c,d,b,e].
            var inputFiles = ((UIMainWindowViewModel)DataGridAllFiles.DataContext).InputFiles;
            var movedFile = inputFiles[rowIndex];
            inputFiles.RemoveAt(rowIndex);
            inputFiles.Insert(index, movedFile);
        }

        public delegate Point GetPosition(IInputElement element);

        private void DatagridAllFiles_PreviewMouseLeftButtonDown(object sender,System.Windows.Input.MouseButtonEventArgs e)
        {
            this.rowIndex = GetCurrentRowIndex(e.GetPosition);
            if (rowIndex < 0)
                return;

            DataGridAllFiles.SelectedIndex = rowIndex;
            var selectedItem = DataGridAllFiles.Items[rowIndex] as UIFileItemViewModel;
            if (selectedItem == null)
            {
                rowIndex = -1;
                return;
            }
            // DoDragDrop blocks until the drag finishes, so Drop runs while rowIndex still holds
            // the source row.
            if (DragDrop.DoDragDrop(DataGridAllFiles, selectedItem, DragDropEffects.Move) != DragDropEffects.None)
            {
                DataGridAllFiles.SelectedItem = selectedItem;
            }
            rowIndex = -1;
        }

        private void ButtonDeleteFiles_Click(object sender,RoutedEventArgs e)
        {
            var selectedItems = DataGridAllFiles.SelectedItems;
            var vm = (UIMainWindowViewModel) this.DataContext;
            // The loop ends only once each OnRemoveFile call has taken its item out of
            // SelectedItems, so index 0 always names the next file.
            while (selectedItems?.Count>0)
            {
                vm.OnRemoveFile.Execute(selectedItems[0]);
            }
        }

        private DataGridRow GetRowItem(int index)
        {
            // Until containers are generated this returns null, so GetCurrentRowIndex finds no row
            // and yields -1; indexes without a generated container are skipped the same way.
            if (DataGridAllFiles.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return DataGridAllFiles.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;

        }
        private int GetCurrentRowIndex(GetPosition pos)
        {
            int curIndex = -1;
            for (int i = 0; i < DataGridAllFiles.Items.Count; i++)
            {
                DataGridRow itm = GetRowItem(i);
                if (itm != null)
                {
                    if (GetMouseTargetRow(itm, pos))
                    {
                        curIndex = i;
                        break;
                    }
                }
            }
            return curIndex;
        }
        private bool GetMouseTargetRow(Visual theTarget, GetPosition position)
        {
            // Descendant bounds are in the row's own coordinates, matching the point taken
            // relative to that same row.
            Rect rect = VisualTreeHelper.GetDescendantBounds(theTarget);
            Point point = position((IInputElement)theTarget);
            return rect.Contains(point);
        }
    }
}
