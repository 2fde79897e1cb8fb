namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Observers are passed as plain objects, so any type can subscribe.
    /// </summary>
    public interface IObservable
    {
        /// <summary>
        /// Subscribe to observable
        /// </summary>
        void AddObserver(object observer);

        /// <summary>
        /// Notify all observers
        /// </summary>
        /// <param name="o">The object we notify</param>
        void NotifyObservers(object o);
    }
}
