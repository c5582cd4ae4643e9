using System;
using System.Collections.Generic;

namespace Cybevel.Core
{
    /// <summary>
    /// An implementation of the observable patten, where a value is passed on when being notified.
    /// </summary>
    /// <typeparam name="T">The type of the value that is passed on.</typeparam>
    public class ObservableDelegate<T>
    {
        private readonly List<WeakReference<IObserver<T>>> weakObservers;
        private readonly List<IObserver<T>> observers;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableDelegate{T}" /> class.
        /// </summary>
        public ObservableDelegate()
        {
            weakObservers = new List<WeakReference<IObserver<T>>>();
            observers = new List<IObserver<T>>();
        }

        /// <summary>
        /// Subscribe an observer to this observable.
        /// </summary>
        /// <param name="observer">The observer that is subscribed.</param>
        /// <param name="value">The most recent value.</param>
        public void Subscribe(IObserver<T> observer, T value)
        {
            // Strong subscribers are held until Unsubscribe is called, so they stay alive as long
            // as this observable does.
            observers.Add(observer);

            // A null value is not pushed on subscribe, so an observer gets no initial Update until
            // the first NotifyObservers call.
            if(value != null)
            {
                observer.Update(value);
            }
        }

        /// <summary>
        /// Unsubscribe an observer from this observable.
        /// </summary>
        /// <param name="observer"></param>
        public void Unsubscribe(IObserver<T> observer)
        {
            observers.Remove(observer);
        }

        /// <summary>
        /// Subscribe an observer as a weak reference to this observable.
        /// </summary>
        /// <param name="observer">The observer that is subscribed.</param>
        /// <param name="value">The most recent value.</param>
        public void WeakSubscribe(IObserver<T> observer, T value)
        {
            // Only a weak reference is kept, so the observer can be collected without
            // unsubscribing; there is no weak counterpart to Unsubscribe.
            weakObservers.Add(new WeakReference<IObserver<T>>(observer));

            if(value != null)
            {
                observer.Update(value);
            }
        }

        /// <summary>
        /// Notify the observers of a new value.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void NotifyObservers(T value)
        {
            // Dead entries are collected first and removed after the loop, because removing from a
            // List while enumerating it with foreach throws.
            List<WeakReference<IObserver<T>>> observersToRemove = new List<WeakReference<IObserver<T>>>();
            foreach (WeakReference<IObserver<T>> weakObserver in weakObservers)
            {
                if(weakObserver.TryGetTarget(out IObserver<T> observer))
                {
                    observer.Update(value);
                }
                else
                {
                    observersToRemove.Add(weakObserver);
                }
            }
            // Weak observers are always notified before strong ones, and NotifyObservers passes
            // null values on, unlike the subscribe methods.
            observersToRemove.ForEach(observerToRemove => weakObservers.Remove(observerToRemove));

            foreach (IObserver<T> observer in observers)
            {
                observer.Update(value);
            }
        }
    }
}
