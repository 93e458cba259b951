/*
 * Retries connections to devices whose addresses were queued with AddDevice, on a background loop
 * that Run starts and Stop cancels. Each pass takes a snapshot of the queue and tries every
 * address in parallel. An attempt loads the device record from IRacsDatabase and connects through
 * the INetwork passed to Run. A device that reconnects gets its stored objects, is attached to the
 * network and triggers the restored event. Reconnected addresses are removed only after all
 * attempts in the pass finish; the others stay for the next pass, which starts after a five-second
 * pause.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using NLog;

    using Dratara.Infrastructure.Utils.Extensions;
    using Dratara.Infrastructure.VirtualController.Core;
    using System.Collections.Generic;
    using System.Linq;

    public class DeviceConnectionRestoreProcess : IDeviceConnectionRestoreProcess
    {
        /// <summary>
        /// Pause between passes in milliseconds: 5000 ms gives one retry pass about every five
        /// seconds.
        /// </summary>
        private const int CONNECTION_RESTORING_TIMER_INTERVAL = 5000;

        /// <summary>
        /// Replaced on each Run and set to null by Stop; the loop keeps the token it captured at
        /// start.
        /// </summary>
        private CancellationTokenSource _cancellationSource;

        private readonly IRacsDatabase _database;

        private INetwork _network;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared between AddDevice callers and the loop, so every access goes through _lock.
        /// Duplicates are allowed, and RemoveDevice drops only one matching entry per call.
        /// </summary>
        private readonly List<string> _disconnectedDeviceAddresses = new List<string>();

        private object _lock = new object();

        public DeviceConnectionRestoreProcess(IRacsDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            _database = database;
        }

        /// <summary>
        /// Stores the network and starts the loop with a fresh cancellation source. Calling Run
        /// again without Stop replaces the source, so a later Stop cancels only the newest loop.
        /// </summary>
        public bool Run(INetwork network)
        {
            _network = network;
            _cancellationSource = new CancellationTokenSource();
            var cancellationToken = _cancellationSource.Token;

            Task.Factory.StartNew(() => 
                ConnectionRestoringTask(cancellationToken), 
                cancellationToken, 
                TaskCreationOptions.LongRunning, 
                TaskScheduler.Current);

            return true;
        }

        /// <summary>
        /// Safe to call before Run, and a second Stop does nothing.
        /// </summary>
        public bool Stop()
        {
            if (_cancellationSource != null)
            {
                _cancellationSource.Cancel();
                _cancellationSource.Dispose();
                _cancellationSource = null;
            }

            return true;
        }

        private async void ConnectionRestoringTask(CancellationToken cancellationToken)
        {
            var tasks = new List<Task>();

            // The loop ends only through the token; failures inside a pass are logged and the next
            // pass runs.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var restoredDevices = new List<string>();

                    tasks.Clear();

                    string[] items;
                    // Copying under the lock lets AddDevice keep working while the slower
                    // connection attempts run on the copy.
                    lock (_lock)
                    {
                        items = _disconnectedDeviceAddresses.ToArray();
                    }

                    foreach (var address in items.ToArray())
                    {
                        var deviceAddress = address;
                        // One task per address, so a slow or unreachable device does not hold up
                        // the others in the same pass.
                        tasks.Add(Task.Run(() =>
                        {
                            _logger.Trace("Restoring device connection: {0}".FormatWith(deviceAddress));

                            var device = _database.GetDevice(deviceAddress);

                            // An address with no database record is skipped and stays queued, so
                            // it is retried on every pass.
                            if (device != null)
                            {
                                var disconnectedDevice = _network.ConnectToDevice(
                                    device.ExternalAddress,
                                    (ushort)device.InternalAddress,
                                    device.CommunicationKey,
                                    device.CommunicationTimeout);

                                // A failed connection leaves the address queued for the next pass.
                                if (disconnectedDevice.IsConnected())
                                {
                                    // Objects are loaded from the stored record before the device
                                    // is attached and announced, so handlers of the restored event
                                    // see a populated device.
                                    disconnectedDevice.InitializeObjects(
                                        device.Objects.ToList());

                                    _network.Attach(disconnectedDevice);
                                    _network.RaiseDeviceConnectionRestoredEvent(disconnectedDevice);

                                    // Attempts run in parallel, so additions to the shared result
                                    // list are serialized.
                                    lock (restoredDevices)
                                    {
                                        restoredDevices.Add(deviceAddress);
                                    }
                                }
                            }
                        }, cancellationToken));
                    }

                    // A failure in any attempt is logged here, so the addresses that reconnected
                    // are still removed and the delay still runs.
                    try
                    {
                        await Task.WhenAll(tasks.ToArray());
                    }
                    catch (Exception exception) when (!(exception is OperationCanceledException))
                    {
                        _logger.Error(exception.Message);
                    }

                    // Only addresses confirmed as reconnected in this pass are removed; addresses
                    // queued during the pass remain.
                    foreach (var item in restoredDevices)
                    {
                        RemoveDevice(item);
                    }

                    // Cancelling during the pause throws OperationCanceledException, which the
                    // catch below swallows; the loop condition then sees the cancelled token and
                    // exits.
                    await Task.Delay(CONNECTION_RESTORING_TIMER_INTERVAL, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception exception)
                {
                    _logger.Error(exception.Message);
                }
            }
        }

        /// <summary>
        /// Queues an address for the next pass; nothing checks whether it is already queued.
        /// </summary>
        public void AddDevice(string deviceAddress)
        {
            lock (_lock)
            {
                _disconnectedDeviceAddresses.Add(deviceAddress);
            }
        }

        private void RemoveDevice(string deviceAddress)
        {
            lock (_lock)
            {
                _disconnectedDeviceAddresses.Remove(deviceAddress);
            }
        }
    }
}
