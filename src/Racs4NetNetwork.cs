/*
 * Manages a set of networked controllers: it opens connections, discovers each controller's
 * objects, and relays their events and connection losses to its own subscribers. Each address
 * keeps one connection record in a shared map. That record holds the port, timeout, password and a
 * manager with a local listening slot on a randomly chosen free UDP port, and reconnecting
 * replaces only the manager. Connected devices live in a list guarded by a lock, and Attach and
 * Remove keep each device's event handlers in step with that list. Lost connections are handed to
 * the restore process, which Initialize starts after the startup connections have been tried and
 * Dispose stops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using NLog;
using Dratara.Domain.Common.Entities;
using Dratara.Infrastructure.Communication.DeviceBus;
using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;
using Dratara.Infrastructure.Communication.Epso3Net.Views;
using Dratara.Infrastructure.Communication.Racs4Net;
using Dratara.Infrastructure.Configuration.Core;
using Dratara.Infrastructure.Cryptography;
using Dratara.Infrastructure.Utils.Extensions;
using Dratara.Infrastructure.Utils.Helpers;
using Dratara.Racs.Domain.MainModule.Dto;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class Racs4NetNetwork : INetwork, IRacsNetDeviceListObserver
    {
        /// <summary>
        /// Shared by all instances and seeded from the clock. It is used only to pick a local UDP
        /// port.
        /// </summary>
        private static readonly Random _random = new Random((int)DateTime.Now.Ticks);
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly List<IRacsNetDevice> _devices = new List<IRacsNetDevice>();
        /// <summary>
        /// One record per device address, reused across reconnects. On a reconnect the record's
        /// manager is replaced, but the record itself is kept.
        /// </summary>
        private readonly ConcurrentDictionary<string, Racs4NetConnectionParameters> _activeConnections = new ConcurrentDictionary<string, Racs4NetConnectionParameters>();
        /// <summary>
        /// Held by DiscoveryDevice and Initialize so that discovery and startup connection never
        /// run at the same time.
        /// </summary>
        private object _initializationLock = new object();
        private object _deviceListLock = new object();
        /// <summary>
        /// Held while a record in _activeConnections is created, or while its manager is replaced
        /// or torn down.
        /// </summary>
        private object _socketCreationLock = new object();
        private object _discoveryStatusLock = new object();
        /// <summary>
        /// Names already counted in the current discovery, so a repeated report does not raise the
        /// count twice. _totalObjectsCount is the object count the device reports, and it is the
        /// divisor for progress.
        /// </summary>
        private readonly List<string> _discoveredObjectsNames = new List<string>();
        private int _totalObjectsCount;
        private int _discoveredObjectsCount;
        private readonly IConfigurationManager _configurationManager;
        private readonly IDeviceConnectionRestoreProcess _deviceConnectionRestoreProcess;
        /// <summary>
        /// Minutes that Initialize waits for all startup connection tasks to finish.
        /// </summary>
        private const double INITIALIZATION_TIMEOUT = 10;

        public event DeviceObjectDiscoveryProgressChanged DiscoveryProgressChanged;

        public event DeviceConnectionLostEventHandler DeviceConnectionLost;

        public event DeviceConnectionRestoredEventHandler DeviceConnectionRestored;

        public Racs4NetNetwork(IConfigurationManager configurationManager, IDeviceConnectionRestoreProcess deviceConnectionRestoreProcess)
        {
            // Both dependencies are required, so a null argument throws at once instead of failing
            // later inside Initialize or a connection-loss handler.
            if (configurationManager == null)
                throw new ArgumentNullException("configurationManager");
            if (deviceConnectionRestoreProcess == null)
                throw new ArgumentNullException("deviceConnectionRestoreProcess");
            _configurationManager = configurationManager;
            _deviceConnectionRestoreProcess = deviceConnectionRestoreProcess;
        }

        /// <summary>
        /// Returns the live list itself, not a copy, and Dispose iterates it directly.
        /// </summary>
        public List<IRacsNetDevice> Devices
        {
            get { return _devices; }
        }

        /// <summary>
        /// Connects to a device that is not yet known, or refreshes one that is, then loads its
        /// objects and returns them as data. A new device is attached only once it is connected. A
        /// known device that has dropped throws DeviceConnectionException instead of being
        /// reconnected here. Progress events are raised while the objects load, through a handler
        /// that is hooked before loading and unhooked in the finally block.
        /// </summary>
        public DeviceData DiscoveryDevice(string deviceAddress, ushort devicePort, string communicationPassword, int communicationTimeout)
        {
            lock (_initializationLock)
            {
                IRacsNetDevice epsoDevice = null;
                try
                {
                    epsoDevice = FindDevice(deviceAddress);
                    if (epsoDevice == null)
                    {
                        epsoDevice = ConnectToDevice(deviceAddress, devicePort, communicationPassword, communicationTimeout);
                        // A new device that fails to connect is not attached, so it is neither
                        // kept in the list nor handed to the restore process.
                        if (epsoDevice.IsConnected())
                        {
                            Attach(epsoDevice);
                        }
                        else
                        {
                            throw new DeviceConnectionException("Connecting to device: {0}. Error".FormatWith(deviceAddress));
                        }
                    }
                    else
                    {
                        if (!epsoDevice.IsConnected())
                        {
                            throw new DeviceConnectionException("Connecting to device: {0}. Error".FormatWith(deviceAddress));
                        }
                        _logger.Trace("Discovering device: {0}. Device already connected: Signature: {1}. Firmware: {2} Number of objects: {3}".FormatWith(deviceAddress,
                            epsoDevice.Info.SerialNumber, epsoDevice.Info.FirmwareVersion, epsoDevice.Info.NumberOfObjects));
                        // Refreshes the already attached device's details before its objects are
                        // read.
                        epsoDevice.Update();
                    }
                    // This handler is hooked only for the length of this call, and the finally
                    // block unhooks it even when loading throws.
                    epsoDevice.DeviceObjectDiscovered += EpsoDeviceDeviceObjectDiscovered;
                    var deviceData = FromEpsoDevice(epsoDevice);
                    // Set before the counters are reset, so progress callbacks divide by this
                    // device's object count.
                    _totalObjectsCount = epsoDevice.Info.NumberOfObjects;
                    ClearDiscoveryStatus();
                    // If loading reports failure, the data is returned with an empty object list
                    // rather than an exception.
                    if (epsoDevice.LoadDeviceObjects())
                        epsoDevice.Objects.ForEach(obj =>
                        {
                            _logger.Trace(">>>> Device: {0}. Object found: Name: {1}: Index: {2}. Type: {3}. Default function: {4}. Object state: {5}".FormatWith(deviceAddress, obj.Info.Name, obj.Info.Index, obj.Info.Type, obj.Info.DefaultFunction, obj.Info.State));
                            deviceData.DeviceObjects.Add(FromEpsoDeviceObject(obj));
                        });

                    return deviceData;
                }
                catch (DeviceConnectionException)
                {
                    throw;
                }
                catch (Exception dx)
                {
                    _logger.Error(dx.Message);
                    throw;
                }
                finally
                {
                    if (epsoDevice != null)
                        epsoDevice.DeviceObjectDiscovered -= EpsoDeviceDeviceObjectDiscovered;
                }
            }
        }

        /// <summary>
        /// Creates or refreshes the connection record for the address, then tries to connect. The
        /// device is returned whether or not the attempt succeeds, so callers must check
        /// IsConnected. For a known address, the port and timeout are overwritten, and the old
        /// manager is disposed before a new one is built, which opens a fresh listening slot on a
        /// new local port.
        /// </summary>
        public IRacsNetDevice ConnectToDevice(string deviceAddress, ushort port, string communicationKey, int communicationTimeout)
        {
            Racs4NetConnectionParameters connectionParameters;
            lock (_socketCreationLock)
            {
                if (!_activeConnections.ContainsKey(deviceAddress))
                {
                    connectionParameters = CreateConnectionParameters(deviceAddress, port, communicationKey, communicationTimeout);
                    _activeConnections.TryAdd(deviceAddress, connectionParameters);
                }
                else
                {
                    connectionParameters = _activeConnections[deviceAddress];
                    connectionParameters.Port = port;
                    connectionParameters.CommunicationTimeout = communicationTimeout;
                    if (connectionParameters.Racs4NetManager != null)
                    {
                        // Disposing the old manager before replacing it releases its listening
                        // slot. The field is set to null so that, if building the new manager
                        // throws, the record never points at a disposed manager.
                        connectionParameters.Racs4NetManager.Dispose();
                        connectionParameters.Racs4NetManager = null;
                    }
                    connectionParameters.Racs4NetManager = CreateRacs4NetManager(communicationKey, deviceAddress);
                }
            }
            _logger.Trace("Connecting to device: {0}".FormatWith(deviceAddress));
            // Each call builds a new device object on the shared record, so the record outlives
            // any single device instance.
            var racsDevice = new RacsNetDevice(new RacsEpsoDeviceView(connectionParameters));
            if (racsDevice.Connect())
            {
                _logger.Info("Connected: {0}. Signature: {1}. Firmware: {2} Number of objects: {3}".FormatWith(deviceAddress, racsDevice.Info.SerialNumber,
                           racsDevice.Info.FirmwareVersion, racsDevice.Info.NumberOfObjects));
            }
            else
            {
                _logger.Error("Connecting to device: {0}. Error".FormatWith(deviceAddress));
            }
            return racsDevice;
        }

        private Racs4NetConnectionParameters CreateConnectionParameters(string deviceAddress, ushort devicePort, string communicationKey, int communicationTimeout)
        {
            var connectionParameters = new Racs4NetConnectionParameters();
            connectionParameters.IPAddress = deviceAddress;
            connectionParameters.Port = devicePort;
            connectionParameters.CommunicationPassword = communicationKey;
            connectionParameters.Racs4NetManager = CreateRacs4NetManager(communicationKey, deviceAddress);
            connectionParameters.CommunicationTimeout = communicationTimeout;
            return connectionParameters;
        }

        /// <summary>
        /// Builds a manager keyed with the decoded communication key, then opens its listening slot
        /// on the local address and on a free UDP port.
        /// </summary>
        private Racs4NetManager CreateRacs4NetManager(string communicationKey, string deviceAddress)
        {
            var bytes = GetCommunicationKeyBytes(communicationKey);
            var racs4NetManager = new Racs4NetManager("VirtualControllerNetwork", "", new List<string>());
            racs4NetManager.SetSecretKey(bytes);
            var racsIpAddress = GetLocalIPAddress();
            var racsPort = GetFreeUdpPort();
            _logger.Trace("Connecting to device: {0}. Local port is: {1}".FormatWith(deviceAddress, racsPort));
            racs4NetManager.CreateListenSlot(IPAddress.Parse(racsIpAddress), racsPort, false);
            return racs4NetManager;
        }

        /// <summary>
        /// Decrypts the stored key and pads it with spaces to at least 16 characters before ASCII
        /// encoding. A 10-character key therefore becomes 16 bytes, while a longer key is kept
        /// whole, because PadRight never truncates. Characters outside ASCII are encoded as '?'
        /// bytes.
        /// </summary>
        private byte[] GetCommunicationKeyBytes(string communicationKey)
        {
            string secretKey = SymmetricEncriptionService.Decrypt(communicationKey).PadRight(16);
            return System.Text.Encoding.ASCII.GetBytes(secretKey);
        }

        /// <summary>
        /// Picks a random port between 10000 and 65535 that no active UDP listener is using. The
        /// range holds 55536 ports; busy ports are filtered out, and the random index selects one
        /// of the remaining ports.
        /// </summary>
        private ushort GetFreeUdpPort()
        {
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] activeUdpListeners = ipGlobalProperties.GetActiveUdpListeners();
            var busyPorts = from endPoint in activeUdpListeners select endPoint.Port;
            var freePorts = Enumerable.Range(10000, 65535 - 10000 + 1).Where(port => !busyPorts.Contains(port));
            var index = _random.Next(freePorts.Count() - 1);
            var port = freePorts.ElementAt(index);
            return (ushort)port;
        }

        /// <summary>
        /// Uses the workstation's address unless the VirtualControllerLocalIPAddress setting is
        /// present, in which case the setting's value is used instead.
        /// </summary>
        private string GetLocalIPAddress()
        {
            var ipAddress = WorkstationInfo.GetLocalIPAddress();
            var configValue = _configurationManager.AppSettings["VirtualControllerLocalIPAddress"]?.Value;
            if (configValue != null)
            {
                ipAddress = configValue;
            }
            return ipAddress;
        }

        private void EpsoDeviceDeviceObjectDiscovered(string objectName)
        {
            // Runs on a pool thread, so DiscoveryProgressChanged subscribers are called off the
            // caller's thread. Several of these run at once, so the names and the count are
            // changed and read under a lock.
            Task.Factory.StartNew(() =>
            {
                var progress = 0;
                lock (_discoveryStatusLock)
                {
                    // A name reported more than once is counted only once.
                    if (!_discoveredObjectsNames.Contains(objectName))
                    {
                        _discoveredObjectsNames.Add(objectName);
                        _discoveredObjectsCount++;
                    }

                    if (_totalObjectsCount > 0)
                    {
                        // Progress is an integer percentage: with 8 objects in all and 3 found,
                        // 100 * 3 / 8 gives 37. A total of zero leaves progress at 0 instead of
                        // dividing by zero.
                        progress = 100 * _discoveredObjectsCount / _totalObjectsCount;
                    }
                }
                // Raised outside the lock, so a slow subscriber does not hold up the other
                // callbacks.
                DiscoveryProgressChanged?.Invoke(progress);
            });
        }

        /// <summary>
        /// Maps the device details to a data object with an empty object list, which
        /// DiscoveryDevice then fills.
        /// </summary>
        private DeviceData FromEpsoDevice(IRacsNetDevice epsoDevice)
        {
            return new DeviceData()
            {
                Signature = epsoDevice.Info.SerialNumber,
                FirmwareRevision = epsoDevice.Info.FirmwareVersion,
                HardwareRevision = epsoDevice.Info.HardwareVersion,
                Comment = epsoDevice.Info.Comment,
                Description = epsoDevice.Info.Description,
                DeviceObjects = new List<DeviceObjectData>()
            };
        }

        /// <summary>
        /// Copies an object's details into the data object. The kind is stored as its byte value,
        /// and the type text is read as hexadecimal, so "1A" becomes 26. Type text that is not
        /// valid hex throws FormatException, which fails the whole discovery.
        /// </summary>
        private DeviceObjectData FromEpsoDeviceObject(IEpsoDeviceObject epsoDeviceObject)
        {
            return new DeviceObjectData()
            {
                Comment = epsoDeviceObject.Info.Comment,
                DefaultFunction = epsoDeviceObject.Info.DefaultFunction.FunctionAndLocation,
                Description = epsoDeviceObject.Info.Description,
                Index = epsoDeviceObject.Info.Index,
                Name = epsoDeviceObject.Info.Name,
                ObjectKind = (byte)epsoDeviceObject.Info.Kind,
                Type = int.Parse(epsoDeviceObject.Info.Type, System.Globalization.NumberStyles.HexNumber)
            };
        }

        /// <summary>
        /// Resets progress tracking before a new load. The caller sets the total separately.
        /// </summary>
        private void ClearDiscoveryStatus()
        {
            lock (_discoveryStatusLock)
            {
                _discoveredObjectsCount = 0;
                _discoveredObjectsNames.Clear();
            }
        }

        /// <summary>
        /// Connects to each stored device on its own pool task, seeds it with its stored objects,
        /// and attaches it whether or not it connected, so a later restore can find it in the list.
        /// Devices that failed to connect are handed to the restore process and reported as lost.
        /// The wait is bounded: tasks still running when it ends keep going, and the restore
        /// process starts once the lock is released.
        /// </summary>
        public void Initialize(IList<Device> devices)
        {
            lock (_initializationLock)
            {
                var inicializationTasks = new List<Task>();
                devices.ForEach(device =>
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                         _logger.Trace("Initializing device: {0}".FormatWith(device.ExternalAddress));
                        // The stored internal address is used as the port.
                        var epsoDevice = ConnectToDevice( device.ExternalAddress, (ushort)device.InternalAddress, device.CommunicationKey, device.CommunicationTimeout);
                        epsoDevice.InitializeObjects(device.Objects.ToList());

                       Attach(epsoDevice);
                        if (!epsoDevice.IsConnected())
                        {
                            _deviceConnectionRestoreProcess.AddDevice(device.ExternalAddress);
                            RaiseDeviceConnectionLostEvent(epsoDevice);
                        }
                    });
                    inicializationTasks.Add(task);
                });
                // If all tasks finish in time and any of them failed, WaitAll throws
                // AggregateException. That exception leaves Initialize before the restore process
                // is started.
                Task.WaitAll(inicializationTasks.ToArray(), TimeSpan.FromMinutes(INITIALIZATION_TIMEOUT));
            }
            _deviceConnectionRestoreProcess.Run(this);
        }

        /// <summary>
        /// Matches on the exact address text and returns null when no device has that address.
        /// </summary>
        public IRacsNetDevice FindDevice(string address)
        {
            return _devices.FirstOrDefault(dev => dev.IPAddress.Equals(address));
        }

        public event DeviceObjectEventHandler DeviceObjectEvent;

        /// <summary>
        /// Keeps at most one device per address. An existing device with the same address is
        /// removed first, which also drops its event handlers, and then the new one is added and
        /// subscribed.
        /// </summary>
        public void Attach(IRacsNetDevice device)
        {
            lock (_deviceListLock)
            {
                if (_devices.Any(d => d.IPAddress.Equals(device.IPAddress)))
                {
                    Remove(_devices.FirstOrDefault(d => d.IPAddress.Equals(device.IPAddress)));
                }
                _devices.Add(device);
            }
            device.DeviceObjectEvent += OnDeviceObjectEvent;
            device.ConnectionLost += OnDeviceConnectionLost;
        }

        /// <summary>
        /// Unsubscribes before removing, so the removed device's events no longer reach this
        /// network.
        /// </summary>
        public void Remove(IRacsNetDevice device)
        {
            device.DeviceObjectEvent -= OnDeviceObjectEvent;
            device.ConnectionLost -= OnDeviceConnectionLost;
            lock (_deviceListLock)
            {
                _devices.Remove(device);
            }
        }

        private void OnDeviceObjectEvent(RacsNetDeviceObjectEventArgs e)
        {
            DeviceObjectEvent?.Invoke(e);
        }

        /// <summary>
        /// Every lost connection is queued for restoring and then passed on to this network's own
        /// subscribers.
        /// </summary>
        private void OnDeviceConnectionLost(DeviceConnectionLostEventArgs e)
        {
            _deviceConnectionRestoreProcess.AddDevice(e.Device.IPAddress);
            RaiseDeviceConnectionLostEvent(e.Device);
        }

        public void RaiseDeviceConnectionLostEvent(IRacsNetDevice device)
        {
            DeviceConnectionLost?.Invoke(new DeviceConnectionLostEventArgs(device));
        }

        public void RaiseDeviceConnectionRestoredEvent(IRacsNetDevice device)
        {
            DeviceConnectionRestored?.Invoke(new DeviceConnectionRestoredEventArgs(device));
        }

        /// <summary>
        /// Stops the restore process first. It then unhooks every device before disconnecting any
        /// of them, so events raised while devices close do not reach this network's handlers.
        /// Listen slots are destroyed only for addresses that have a connection record.
        /// </summary>
        public void Dispose()
        {
            _deviceConnectionRestoreProcess.Stop();
            foreach (var device in Devices)
            {
                device.DeviceObjectEvent -= OnDeviceObjectEvent;
                device.ConnectionLost -= OnDeviceConnectionLost;
            }
            foreach (var device in Devices)
            {
                if (device.IsConnected())
                {
                    device.Disconnect();
                }
                if (_activeConnections.ContainsKey(device.IPAddress))
                {
                    DestroyDeviceListenSlot(device.IPAddress);
                }
            }
        }

        private void DestroyDeviceListenSlot(string deviceAddress)
        {
            // A restore attempt still running may be replacing the record's manager in
            // ConnectToDevice, which holds this lock meanwhile.
            lock (_socketCreationLock)
            {
                if (_activeConnections.ContainsKey(deviceAddress))
                {
                    _activeConnections[deviceAddress].Racs4NetManager.DestroyListenSlot();
                }
            }
        }
    }
}
