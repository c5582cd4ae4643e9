/*
 * Runs delegates on the synchronization context captured when the service is constructed, usually
 * the WPF UI thread, through a TaskFactory bound to that context's scheduler.
 */
using System;
using System.Threading.Tasks;

namespace Cybevel.Core.Threading
{
    public class WPFSynchronizationService : ISynchronizationService
    {

        private readonly TaskFactory  synchronizationTaskFactory;

        public WPFSynchronizationService()
        {
            // The service must be constructed on the UI thread, because
            // FromCurrentSynchronizationContext throws InvalidOperationException when no context
            // is current.
            synchronizationTaskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
        }

        public Task RunAsync(Action action)
        {
            return synchronizationTaskFactory.StartNew(action);
        }

        public Task<T> RunAsync<T>(Func<T> action)
        {
            return synchronizationTaskFactory.StartNew(action);
        }

        public Task RunAsync(Func<Task> action)
        {
            // Unwrap makes the returned task finish when the async delegate's task finishes, not
            // merely when the delegate has started it.
            return synchronizationTaskFactory.StartNew(action).Unwrap();
        }

        public Task<T> RunAsync<T>(Func<Task<T>> action)
        {
            return synchronizationTaskFactory.StartNew(action).Unwrap();
        }
    }
}
