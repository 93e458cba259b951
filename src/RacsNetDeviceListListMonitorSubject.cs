/*
 * Serves as the base for device-list monitors. Start runs the subclass's CheckDeviceListChanges on
 * a long-running task with a fresh cancellation token, and Stop cancels and disposes that source.
 * Observers, each registered once through RegistryObserver, receive every Attach and Remove call,
 * in registration order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public abstract class RacsNetDeviceListListMonitorSubject : IRacsNetDeviceListMonitor
    {
        private CancellationTokenSource _cancellationSource;
        /// <summary>
        /// Static, so one event is shared by every monitor instance and subclass; a single Set
        /// releases only one waiting loop.
        /// </summary>
        protected static readonly AutoResetEvent AutoResetEvent = new AutoResetEvent(false);
        private readonly List<IRacsNetDeviceListObserver> _observers = new List<IRacsNetDeviceListObserver>();

        protected abstract void CheckDeviceListChanges(CancellationToken cancellationToken);

        public void Start()
        {
            // Each instance has its own source, so Stop cancels only this monitor's loop.
            _cancellationSource = new CancellationTokenSource();
            var cancellationToken = _cancellationSource.Token;

            // Passing the token to StartNew also means the task never runs if Stop cancels before
            // it starts.
            Task.Factory.StartNew(
                () => CheckDeviceListChanges(cancellationToken),
                cancellationToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Current);
        }

        public void Stop()
        {
            // Stop before any Start, or a second Stop, does nothing.
            if (_cancellationSource != null)
            {
                _cancellationSource.Cancel();
                _cancellationSource.Dispose();
                _cancellationSource = null;
            }
        }

        public void Attach(IRacsNetDevice device)
        {
            // Iterating a snapshot lets an observer register another during the call without
            // breaking the loop; the newcomer is skipped this time.
            foreach (IRacsNetDeviceListObserver observer in _observers.ToArray())
            {
                observer.Attach(device);
            }
        }

        public void Remove(IRacsNetDevice device)
        {
            foreach (IRacsNetDeviceListObserver observer in _observers.ToArray())
            {
                observer.Remove(device);
            }
        }

        public void RegistryObserver(IRacsNetDeviceListObserver observer)
        {
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
        }
    }
}
