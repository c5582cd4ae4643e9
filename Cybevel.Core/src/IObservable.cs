namespace Cybevel.Core
{
    /// <summary>
    /// A way to observe object state changes in a strongly-typed manner.
    /// </summary>
    /// <remarks><see cref="System.IObservable{T}"/> already exists in .NET Framework,
    /// but is not as straight-forward as this description, which wraps the object and its changes.
    /// Its main pitch is composability and integration with LINQ. Hence, we need something custom that's
    /// easy to use in our implementations.</remarks>
    public interface IObservable<T>
    {
        /// <summary>
        /// Subscribe a new observer, allowing it to see state changes as they happen.
        /// Observers are expected not to modify shared project state and use cooperative scheduling
        /// (i.e. only react on state changes on the thread they are on).
        /// </summary>
        /// <param name="observer">The new observer.</param>
        public void Subscribe(IObserver<T> observer);

        /// <summary>
        /// Unsubscribe an observer, causing them to no longer observe state changes.
        /// </summary>
        /// <param name="observer">The observer to be unsubscribed.</param>
        public void Unsubscribe(IObserver<T> observer);

        /// <summary>
        /// Subscribe a new observer with a weak reference to that observer.
        /// </summary>
        /// <param name="observer">The new observer.</param>
        public void WeakSubscribe(IObserver<T> observer);
    }

    /// <summary>
    /// The observer of an <see cref="IObservable{T}"/>.
    /// </summary>
    /// <remarks>Just an object which can be subscribed.
    /// It's this class' responsibility to track the subscription.</remarks>
    public interface IObserver<T>
    {
        /// <summary>
        /// Update the observer with a value.
        /// </summary>
        /// <param name="value">The new value, which has changed.</param>
        /// <remarks>
        /// Observers are expected not to modify shared project state and use cooperative scheduling
        /// (i.e. only react to state changes on the thread they are on).
        /// </remarks>
        public void Update(T value);
    }
}
