namespace Velnoza.QuickLoop.UI
{
    /// <summary>
    /// Receives the object from NotifyObservers.
    /// </summary>
    internal interface IObserver
    {
        /// <summary>
        /// Updates the observer with new instance which represent the last updates that happens
        /// before we are notify
        /// </summary>
        /// <param name="o">The observable object which updated the observer</param>
        void Update(object o);
    }
}
