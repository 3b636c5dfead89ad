/*
 * Code-behind for the main window that passes window, preview-panel, keyboard, drag-and-drop and
 * context-menu events to the UIMainWindowViewModel in DataContext, mostly by executing its
 * commands. Two FileItemsViewSelector instances, one for the search area and one for the
 * parameters area, are built once in the constructor and re-evaluated together on each resize or
 * on request. The drag handlers share the _dragInProgress flag between enter and leave, so that
 * moving across child controls is not reported as leaving. Most handlers cast DataContext without
 * a null check, so it must already hold a UIMainWindowViewModel when those events arrive.
 */
using System;
using System.CodeDom;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Valbera.Core;
using Valbera.Core.Plugins.Manifests.Commands;
using Valbera.UI.ViewModels;
using Key = System.Windows.Input.Key;
using TextBox = System.Windows.Controls.TextBox;

namespace Valbera.UI.Views
{
    /// <summary>
    /// Interaction logic for UIMainWindow.xaml
    /// </summary>
    public partial class UIMainWindow : Window
    {
        /// <summary>
        /// Built from the search autocomplete control, its removable-items list and its
        /// show-all-files button; only this selector sets Allowance, to 50.
        /// </summary>
        private readonly FileItemsViewSelector _fileItemsViewSelectorSearch;
        private readonly FileItemsViewSelector _fileItemsViewSelectorParameters;
        /// <summary>
        /// Set true on every drag enter and false on every leave; the deferred check in OnDragLeave
        /// reads it to tell a real leave from a move onto a child element.
        /// </summary>
        private bool _dragInProgress;

        public UIMainWindow()
        {
            InitializeComponent();
            // Acts through InputManager.Current rather than through this window, and runs before
            // any handlers are attached.
            DisableWPFTabletSupport();
            LocationChanged += UIMainWindow_LocationChanged;
            SizeChanged += UIMainWindow_SizeChanged;
            PreviewPanel.SizeChanged += PreviewPanel_SizeChanged;
            _fileItemsViewSelectorSearch = new FileItemsViewSelector(SearchAutocompleteControl,
                                                                                RemovableItemsItemsControl_search,
                                                                                ButtonShowAllFiles_search)
                                           {
                                               Allowance = 50d
                                           };
            // Unlike the search selector, this one takes maxWidthSource_Parameters as its first
            // argument and keeps the default Allowance.
            _fileItemsViewSelectorParameters = new FileItemsViewSelector(maxWidthSource_Parameters,
                                                                         RemovableItemsItemsControl_parameters,
                                                                         ButtonShowAllFiles_parameters);
        }


        private void PreviewPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var viewModel = (UIMainWindowViewModel) DataContext;
            viewModel.OnPreviewPanelSizeChanged.Execute(sender);
        }

        private void UIMainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var viewModel = (UIMainWindowViewModel) DataContext;
            var window = (Window) sender;
            viewModel.OnWindowSizeOrPositionChanged.Execute(sender);
            // Width and Height are the requested sizes, not ActualWidth and ActualHeight, and they
            // are stored only after the command has run.
            viewModel.WindowWidth = window.Width;
            viewModel.WindowHeight = window.Height;
            // The space open to the file lists changes with the window, so both show-all-files
            // buttons are re-evaluated on every resize.
            RecalcButtonAllFilesVisibility();
        }

        /// <summary>
        /// A move runs the same command as a resize but leaves the stored size and the button
        /// visibility unchanged.
        /// </summary>
        private void UIMainWindow_LocationChanged(object sender, EventArgs e)
        {
            var viewModel = (UIMainWindowViewModel) DataContext;
            viewModel.OnWindowSizeOrPositionChanged.Execute(sender);
        }

        /// <summary>
        /// ActualWidth and ActualHeight give the laid-out size, which is 0 by 0 until the panel has
        /// been measured and arranged.
        /// </summary>
        public System.Windows.Size PreviewContainerSize => new System.Windows.Size(PreviewPanel.ActualWidth, PreviewPanel.ActualHeight);

        public ComboBox PreviewFileListComboBox => PreviewPanel.FileList;

        private void SkillLabel_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (UIMainWindowViewModel) DataContext;
            // The menu opens only when debug mode is on or left Ctrl is held, and only if at least
            // one alternative exists; otherwise a right click does nothing here.
            if ((viewModel.IsDebugMode || Keyboard.IsKeyDown(Key.LeftCtrl)) &&
                viewModel.DebugAlternativeSkills != null &&
                viewModel.DebugAlternativeSkills.Any())
            {
                var contextMenu = new ContextMenu();
                foreach (CommandMatch alternativeSkill in viewModel.DebugAlternativeSkills)
                {
                    // Shows the id with its weight, e.g. id "A" with weight 3 gives "A(3)"; the
                    // bare id goes into Tag for the click handler.
                    var header = alternativeSkill.SkillId + "(" + alternativeSkill.Weight + ")";
                    var debugAlternativeSkillItem = new MenuItem {Header = header, Tag = alternativeSkill.SkillId};
                    debugAlternativeSkillItem.Click += DebugAlternativeSkillItem_Click;
                    contextMenu.Items.Add(debugAlternativeSkillItem);
                }

                // The Blueprint entry is added only when there is XML to show, and it always comes
                // after the alternatives.
                if (!string.IsNullOrEmpty(viewModel.DebugBlueprintXml))
                {
                    var debugBlueprintXmlItem = new MenuItem();
                    debugBlueprintXmlItem.Header = "Blueprint";
                    debugBlueprintXmlItem.Click += DebugBlueprintXml_Click;
                    contextMenu.Items.Add(debugBlueprintXmlItem);
                }
                contextMenu.PlacementTarget = sender as Label;
                contextMenu.IsOpen = true;
            }
        }

        private void DebugAlternativeSkillItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            var viewModel = (UIMainWindowViewModel) DataContext;
            // Tag holds the SkillId stored when the menu was built, so choosing an entry selects
            // that alternative skill by its id.
            viewModel.OnSelectById.Execute(item.Tag);
        }

        private void DebugBlueprintXml_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (UIMainWindowViewModel) DataContext;
            // A random name in the temp folder, creating no other file; ".xml" makes the shell open
            // it with whatever program handles XML.
            var tempFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(tempFileName, viewModel.DebugBlueprintXml);
            Process.Start(tempFileName);
        }

        /// <summary>
        /// Uses reflection on non-public members of the WPF input stack: it reads the StylusLogic
        /// property of InputManager.Current, then calls its OnTabletRemoved with index 0. Nothing
        /// is done when no tablet devices are reported or when StylusLogic is null. The while loop
        /// re-reads devices.Count after each call, so it ends only once those calls have emptied
        /// the collection.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            System.Windows.Input.TabletDeviceCollection devices = System.Windows.Input.Tablet.TabletDevices;
            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                var inputManagerType = typeof(InputManager);

                // Call the StylusLogic method on the InputManager.Current instance.
                var stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                                                                 BindingFlags.NonPublic | BindingFlags.Instance |
                                                                 BindingFlags.GetProperty, null,
                                                                 InputManager.Current, null);

                if (stylusLogic != null)
                {
                    //  Get the type of the stylusLogic returned from the call to StylusLogic.
                    var stylusLogicType = stylusLogic.GetType();

                    // Loop until there are no more devices to remove.
                    while (devices.Count > 0)
                    {
                        // Remove the first tablet device in the devices collection.
                        stylusLogicType.InvokeMember("OnTabletRemoved", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null,
                                                     stylusLogic, new object[] {(uint) 0});
                    }
                }
            }
        }

        /// <summary>
        /// Called from the resize handler and also public; the parameters selector is updated
        /// first, then the search selector.
        /// </summary>
        public void RecalcButtonAllFilesVisibility()
        {
            _fileItemsViewSelectorParameters.EnsureButtonAllFilesVisibility();
            _fileItemsViewSelectorSearch.EnsureButtonAllFilesVisibility();
        }

        /// <summary>
        /// Hides both show-all-files buttons through their selectors, in the same order as
        /// RecalcButtonAllFilesVisibility.
        /// </summary>
        public void HideAllFilesButtons()
        {
            _fileItemsViewSelectorParameters.HideAllFilesButton();
            _fileItemsViewSelectorSearch.HideAllFilesButton();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+V with no other modifier matches; Ctrl+Shift+V fails the equality test on
            // Keyboard.Modifiers.
            if (e.Key == Key.V &&
                Keyboard.Modifiers == ModifierKeys.Control)
            {
                var viewModel = (UIMainWindowViewModel) DataContext;
                var focusedElement = FocusManager.GetFocusedElement(this) as TextBoxBase;
                // The as-cast gives null unless a TextBoxBase has focus, so the flag tells the
                // view model whether a text box or rich text box is focused.
                var eventArgs = new PasteFilesEventArgs(focusedElement is TextBoxBase);
                viewModel.OnPasteFiles.Execute(eventArgs);
                // Copying Handled back stops the keystroke from reaching the focused control only
                // when the view model marked the paste as handled.
                e.Handled = eventArgs.Handled;
            }
        }

        private void OnDropFiles(object sender, DragEventArgs e)
        {
            var viewModel = (UIMainWindowViewModel) DataContext;
            // Drops that carry no file paths, such as plain text, are ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var args = new DropFilesEventArgs((string[]) e.Data.GetData(DataFormats.FileDrop));
                // A null DataContext or a false CanExecute skips the drop without any message.
                if (viewModel != null &&
                    viewModel.OnDropFiles.CanExecute(args))
                {
                    viewModel.OnDropFiles.Execute(args);
                }
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Set before any check, so even a drag without files counts as in progress for the
            // deferred test in OnDragLeave.
            _dragInProgress = true;
            var viewModel = (UIMainWindowViewModel) DataContext;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var args = new DropFilesEventArgs((string[]) e.Data.GetData(DataFormats.FileDrop));
                if (viewModel != null &&
                    viewModel.OnDropFiles.CanExecute(args))
                {
                    // Gated by OnDropFiles.CanExecute rather than by OnDropEnter's own, so the
                    // enter command runs only for drops that would be accepted.
                    viewModel.OnDropEnter.Execute(args);
                }
            }
        }

        /// <summary>
        /// Files dropped on a recommended skill: its command adds them, selects the skill and
        /// marks the drop handled, so the window's own drop handler does not add them again.
        /// </summary>
        private void DropRecommendation_OnDrop(object sender, DragEventArgs e)
        {
            // Each recommendation element carries its UIRecommendationViewModel as DataContext;
            // the DragEventArgs are passed whole to its command.
            var recommendation = (UIRecommendationViewModel) ((FrameworkElement) sender).DataContext;
            recommendation.OnSelectSkill.Execute(e);
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            _dragInProgress = false;
            // Moving onto a child raises DragLeave here and then a bubbling DragEnter that sets
            // the flag again; BeginInvoke queues the check behind the current event, so
            // OnDropLeave runs only when no enter has followed.
            Dispatcher.BeginInvoke((Action) (() =>
                                             {
                                                 // We do a delay trick to check whether the drag button was pressed on a child conetrol
                                                 if (!_dragInProgress)
                                                 {
                                                     var viewModel = (UIMainWindowViewModel)DataContext;
                                                     viewModel?.OnDropLeave.Execute(e);
                                                 }
                                             }));
        }
    }
}
