using System;
using System.Windows.Threading;

namespace Valbera.Utils
{
    /// <summary>
    /// Runs an action on the current dispatcher once no new call has come for the given interval.
    /// </summary>
    public class DebounceDispatcher
    {
        private DispatcherTimer _timer;

        public void Debounce(int interval, Action<object> action, object param = null, DispatcherPriority priority = DispatcherPriority.ApplicationIdle)
        {
            _timer?.Stop();
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), priority, (s, e) =>
            {
                ((DispatcherTimer)s).Stop();
                action(param);
            }, Dispatcher.CurrentDispatcher);
        }
    }
}
