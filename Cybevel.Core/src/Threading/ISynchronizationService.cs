using System;
using System.Threading.Tasks;

namespace Cybevel.Core.Threading
{
    /// <summary>
    /// Provides a way to synchronize with threads.
    /// </summary>
    public interface ISynchronizationService
    {
        /// <summary>
        /// Run an action synchronously and return a task. The action runs on the dispatcher if called off-thread.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public Task RunAsync(Action action);

        /// <summary>
        /// Run an action synchronously and return a task with a return value. The action runs on the dispatcher if called off-thread.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public Task<T> RunAsync<T>(Func<T> action);

        /// <summary>
        /// Run an asynchronous action on the current context.
        /// This TAP version is necessary because moving an operation back on the GUI thread may change timing and deadlock or shift start times.
        /// The returned task completes when the asynchronous provided action completes.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public Task RunAsync(Func<Task> action);

        /// <summary>
        /// Run an asynchronous action on the current context.
        /// This TAP version is necessary because moving an operation back on the GUI thread may change timing and deadlock or shift start times.
        /// The returned task completes when the asynchronous provided action completes.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public Task<T> RunAsync<T>(Func<Task<T>> action);
    }
}
