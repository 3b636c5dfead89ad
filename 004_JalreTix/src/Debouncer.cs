/*
 * Runs an action only after calls stop for a delay: each Debounce call cancels the wait of the one
 * before it, so a burst ends in a single run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTix
{
    public sealed class Debouncer : IDisposable
    {
        private readonly TimeSpan _delay;
        CancellationTokenSource _pendingCancellation;
        private readonly object _lock = new object();

        public Debouncer(TimeSpan? delay)
        {
            // A null delay means one second.
            _delay = delay ?? TimeSpan.FromSeconds(1);
        }

        public async Task Debounce(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            // Cancels and disposes the previous source before replacing it, one call at a time, since
            // watcher events call in from several threads.
            CancellationToken token;
            lock (_lock)
            {
                Cancel();
                _pendingCancellation = new CancellationTokenSource();
                token = _pendingCancellation.Token;
            }

            try
            {
                // Example with a one-second delay: calls at 0 ms and 400 ms; the first wait is
                // cancelled and swallowed below, and the action runs near 1400 ms. Cancelling
                // after Task.Run has started does not stop the action.
                await Task.Delay(_delay, token);
                await Task.Run(action, token);
            }
            catch (TaskCanceledException) { }
        }

        public void Cancel()
        {
            if (_pendingCancellation != null)
            {
                _pendingCancellation.Cancel();
                _pendingCancellation.Dispose();
                _pendingCancellation = null;
            }
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
