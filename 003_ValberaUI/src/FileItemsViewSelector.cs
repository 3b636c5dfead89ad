/*
 * Switches between a removable-items list and a show-all-files button, depending on whether the
 * list's full width fits within a reference element's width plus an allowance. The constructor
 * binds two dependency properties one way: one to the list's FullWidth and one to the reference
 * element's ActualWidth. Each change of either property reaches OnPropertyChanged, which reruns
 * the width check. Each run of the check collapses one of the two elements and makes the other
 * visible, so only one of them shows afterwards.
 */
using System.Windows;
using System.Windows.Data;
using CroplandWpf.Components;

namespace Valbera.UI
{
    public class FileItemsViewSelector:DependencyObject
    {
        private readonly RemovableItemsItemsControl _removableItemsItemsControl;
        public static readonly DependencyProperty ItemsControlWidthProperty = DependencyProperty.Register(
            "ItemsControlWidth", typeof(double), typeof(FileItemsViewSelector), new PropertyMetadata());

        public double ItemsControlWidth
        {
            get { return (double) GetValue(ItemsControlWidthProperty); }
            set { SetValue(ItemsControlWidthProperty, value); }
        }
        public static readonly DependencyProperty ReferenceWidthProperty = DependencyProperty.Register(
    "ReferenceWidth", typeof(double), typeof(FileItemsViewSelector), new PropertyMetadata());

        public double ReferenceWidth
        {
            get { return (double)GetValue(ReferenceWidthProperty); }
            set { SetValue(ReferenceWidthProperty, value); }
        }
        /// <summary>
        /// Extra width the list may take beyond the reference before the button replaces it; it
        /// defaults to 0.
        /// </summary>
        public static readonly DependencyProperty AllowanceProperty = DependencyProperty.Register(
    "Allowance", typeof(double), typeof(FileItemsViewSelector), new PropertyMetadata(0d));

        public double Allowance
        {
            get { return (double)GetValue(AllowanceProperty); }
            set { SetValue(AllowanceProperty, value); }
        }
        public FileItemsViewSelector(FrameworkElement widthAutocompleteControl, RemovableItemsItemsControl removableItemsItemsControl, FrameworkElement buttonShowFilesSelector)
        {
            _removableItemsItemsControl = removableItemsItemsControl;
            // Both fields are set before the bindings, whose first value already runs the check.
            _widthFrameworkElement = widthAutocompleteControl;
            _buttonShowAllFiles = buttonShowFilesSelector;
            BindingOperations.SetBinding(this,ItemsControlWidthProperty, new Binding()
            {
                Source = _removableItemsItemsControl,
                Path = new PropertyPath(RemovableItemsItemsControl.FullWidthProperty),
                Mode = BindingMode.OneWay
            });
            BindingOperations.SetBinding(this, ReferenceWidthProperty, new Binding()
            {
                Source = _widthFrameworkElement,
                Path = new PropertyPath(FrameworkElement.ActualWidthProperty),
                Mode = BindingMode.OneWay
            });
        }

        private readonly FrameworkElement _widthFrameworkElement;
        private readonly FrameworkElement _buttonShowAllFiles;
        protected override  void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Allowance is not in this filter, so a new Allowance takes effect only at the next
            // width change or at an explicit EnsureButtonAllFilesVisibility call.
            if (e.Property== ReferenceWidthProperty || e.Property == ItemsControlWidthProperty)
            {
                EnsureButtonAllFilesVisibility();
            }
        }

        private void ShowAllFilesButton()
        {
            _removableItemsItemsControl.Visibility = Visibility.Collapsed;
            _buttonShowAllFiles.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Public so callers can bring the list back directly; the next width change reruns the
        /// check and may switch to the button again.
        /// </summary>
        public void HideAllFilesButton()
        {
            _removableItemsItemsControl.Visibility = Visibility.Visible;
            _buttonShowAllFiles.Visibility = Visibility.Collapsed;
        }
        public void EnsureButtonAllFilesVisibility()
        {
            // The comparison is strict: with ActualWidth 300 and Allowance 10, a FullWidth of 310
            // keeps the list visible, while 311 shows the button instead.
            if(_removableItemsItemsControl.FullWidth>_widthFrameworkElement.ActualWidth+Allowance)
            {
                ShowAllFilesButton();
                return;
            }
            HideAllFilesButton();
        }
    }
}
