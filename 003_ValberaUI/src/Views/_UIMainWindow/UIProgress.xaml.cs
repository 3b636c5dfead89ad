/*
 * Keeps the progress grid scrolled to the active job: a DispatcherTimer started in the constructor
 * ticks once a second on the UI thread and brings the first running or waiting job into view.
 */
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Valbera.Core;
using Valbera.UI.ViewModels;

namespace Valbera.UI.Views._UIMainWindow
{
    /// <summary>
    /// Interaction logic for UIProgress.xaml
    /// </summary>
    public partial class UIProgress : UserControl
    {
        private DispatcherTimer _scrollTimer;


        public UIProgress()
        {
            InitializeComponent();

            _scrollTimer = new DispatcherTimer();
            _scrollTimer.Tick += UpdateScrollPosition;
            _scrollTimer.Interval = new TimeSpan(0, 0, 1);
            _scrollTimer.Start();
        }

        private void UpdateScrollPosition(object sender, EventArgs eventArgs)
        {
            // ItemsSource must be an ObservableCollection of UIJobViewModel, because any other
            // type throws at this cast.
            var source = (ObservableCollection<UIJobViewModel>) Grid.ItemsSource;
            if (Grid.ItemsSource != null)
            {
                // Takes the first match in collection order; when no job is running or waiting,
                // the grid stays where it is.
                var firstJob = source.FirstOrDefault(e => e.State == JobStates.Running || e.State == JobStates.Waiting);
                if (firstJob != null)
                {
                    Grid.ScrollIntoView(firstJob);
                }
            }
        }
    }
}
