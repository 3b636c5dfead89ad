/*
 * Provides a dependency-object view model with one Text property, and two ICommand
 * implementations. Both commands tie CanExecuteChanged to CommandManager.RequerySuggested, so WPF
 * re-asks CanExecute on its global requery cycle. AsyncDelegateCommand awaits a Task-returning
 * delegate through an async void Execute. DelegateCommand runs a synchronous action and caches its
 * last CanExecute answer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CroplandWpf.Helpers;

namespace CroplandWpf.MVVM
{
    public class vmTextInputDialog : DependencyObject
    {
        // DP are defined as public static readonly members of a class
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                nameof(Text),
                typeof(string),
                typeof(vmTextInputDialog),
                new PropertyMetadata());

        public vmTextInputDialog() { }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    // http://stackoverflow.com/questions/3355237/why-do-so-many-people-prefer-to-use-relaycommand
    public class AsyncDelegateCommand : ICommand
    {
        protected readonly System.Predicate<object> _canExecute;
        protected System.Func<object, System.Threading.Tasks.Task> _asyncExecute;
        public event System.EventHandler CanExecuteChanged
        {
            add => System.Windows.Input.CommandManager.RequerySuggested += value;
            remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
        }

        public AsyncDelegateCommand(System.Func<object, System.Threading.Tasks.Task> execute) : this(execute, null)
        {
        }
        public AsyncDelegateCommand(System.Func<object, System.Threading.Tasks.Task> asyncExecute, System.Predicate<object> canExecute)
        {
            _asyncExecute = asyncExecute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command always reports that it can execute.
            if (_canExecute == null)
            {
                return true;
            }

            return _canExecute(parameter);
        }

        /// <summary>
        /// async void: callers cannot await completion, and an exception from the task is raised on
        /// the captured synchronization context instead of being returned.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        /// <summary>
        /// Execute always goes through this method, so an override can run code around the awaited
        /// delegate.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task ExecuteAsync(object parameter)
        {
            await _asyncExecute(parameter);
        }
    }

    public class DelegateCommand : ICommand
    {
        private System.Func<object, bool> canExecute;
        private System.Action<object> executeAction;
        public event System.EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public DelegateCommand(System.Action<object> executeAction, System.Func<object, bool> canExecute = null)
        {
            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Last CanExecute result and its parameter. Only a change in the result for the same
        /// parameter calls InvalidateRequerySuggested, so controls that share the command with other
        /// parameters do not requery each other without end; it starts false for a null parameter,
        /// so the first true result for null triggers one requery.
        /// </summary>
        bool canExecuteCache;
        object canExecuteCacheParameter;
        public bool CanExecute(object parameter)
        {
            // With no predicate the result is true and the cache is left untouched.
            if (canExecute == null) return true;
            var result = canExecute(parameter);
            // Example: for parameter X the cache holds false; a true result raises one requery,
            // and the next call, now cached as true, raises none.
            if (canExecuteCache != result && Equals(canExecuteCacheParameter, parameter))
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
            canExecuteCache = result;
            canExecuteCacheParameter = parameter;
            return canExecuteCache;
        }

        public void Execute( object parameter = null)
        {
            // Runs the action without consulting CanExecute, so a direct caller has to check it
            // first.
            executeAction(parameter);
        }
    }
}
