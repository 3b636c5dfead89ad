/*
 * Runs each queued AgentMessage through a new Executor, then raises Processed with that message.
 * The queue's Enqueued handler dequeues one message and blocks on Task.Run(...).Wait() until
 * execution finishes, so EnqueueMessage returns only after that message has run and Processed has
 * fired. The constructor's ToasterManager goes to every Executor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTix
{
    public class Scheduler
    {
        public class ProcessedEventArgs : EventArgs
        {
            public ProcessedEventArgs(AgentMessage msg)
            {
                this.Message = msg;
            }

            public AgentMessage Message { get; }
        };

        public event EventHandler<ProcessedEventArgs> Processed;

        public Scheduler(ToasterManager toasterManager)
        {
            _queue = new SimpleObservableConcurrentQueue<AgentMessage>();

            _queue.Enqueued += (obj, args) =>
            {
                // Each Enqueued event takes at most one message; if the queue is already empty,
                // nothing runs and Processed is not raised.
                if (_queue.TryDequeue(out var message))
                {
                    Task.Run(async () =>
                    {
                        await new Executor().ExecuteAsync(message, toasterManager, default(CancellationToken));
                    }).Wait();

                    Processed?.Invoke(this, new ProcessedEventArgs(message));
                }
            };
        }

        public void EnqueueMessage(AgentMessage message)
        {
            _queue.Enqueue(message);
        }

        private readonly SimpleObservableConcurrentQueue<AgentMessage> _queue;
    }
}
