/*
 * Wraps an EPSO device view so the virtual controller can connect to the device, watch connection
 * health, report object property changes and look up the device's objects. Connect subscribes to
 * the view's property-change and send-result callbacks. Consecutive send failures are counted, and
 * enough of them trigger Disconnect and then ConnectionLost. Property-change callbacks become
 * DeviceObjectEvent notifications through the event factory. Object lookups build fresh wrapper
 * lists from the view's Objects on each call, and InitializeObjects fills that collection from
 * stored definitions.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using NLog;

    using Dratara.Domain.Common.Entities;
    using Dratara.Infrastructure.Communication.Epso;
    using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;
    using Dratara.Infrastructure.Communication.Epso3Net.Views;
    using Dratara.Infrastructure.Communication.Racs4Net;
    using Dratara.Infrastructure.Utils.Extensions;

    public class RacsNetDevice : IRacsNetDevice
    {
        #region Fields

        /// <summary>
        /// Every property, connection call and lookup goes through this view, and Disconnect
        /// disposes it.
        /// </summary>
        private readonly IEpsoDeviceView _epsoDevice;

        private readonly IEpsoDeviceObjectFactory _deviceObjectFactory = new EpsoDeviceObjectFactory();

        private readonly IRacsNetDeviceEventFactory _racsNetDeviceEventFactory = new RacsNetDeviceObjectEventFactory();

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Changed only by Connect and Disconnect; LoadDeviceObjects connects the view directly and
        /// leaves this flag alone.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Counts send failures since the last successful send or successful Connect.
        /// </summary>
        private int _failedDataSendingCount;

        /// <summary>
        /// After this many send failures in a row the device is treated as lost; any successful
        /// send or connect resets the count to zero.
        /// </summary>
        private const int NUMBER_OF_FAIL_CAUSED_CONNECTION_LOST = 5;

        #endregion

        #region Constructors

        public RacsNetDevice(IEpsoDeviceView epsoDevice)
        {
            _epsoDevice = epsoDevice;
        }

        #endregion

        #region Public events

        public event DeviceObjectDiscovered DeviceObjectDiscovered;

        /// <summary>
        /// Raised after Disconnect once the failure count reaches the limit, and again on each
        /// later consecutive failure.
        /// </summary>
        public event DeviceConnectionLostEventHandler ConnectionLost;

        #endregion

        #region IRacsNetDevice implementation.

        /// <summary>
        /// Builds a new snapshot from the view on every read, so the values reflect the view at
        /// that moment.
        /// </summary>
        public RacsNetDeviceInfo Info
        {
            get
            {
                return new RacsNetDeviceInfo(
                        _epsoDevice.Id,
                        _epsoDevice.DeviceIpPort,
                        _epsoDevice.Firmware,
                        _epsoDevice.Hardware,
                        _epsoDevice.SerialNumber,
                        _epsoDevice.Comment,
                        _epsoDevice.Description,
                        _epsoDevice.NumberOfObjects);
            }
        }

        /// <summary>
        /// This and the next three properties cast the connection parameters with as; parameters of
        /// another type give null, and the member access then throws NullReferenceException.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return (_epsoDevice.ConnectionParameters as Racs4NetConnectionParameters).IPAddress;
            }
        }

        public ushort IPPort
        {
            get
            {
                return (_epsoDevice.ConnectionParameters as Racs4NetConnectionParameters).Port;
            }
        }

        public string CommunicationKey
        {
            get
            {
                return (_epsoDevice.ConnectionParameters as Racs4NetConnectionParameters).CommunicationPassword;
            }
        }

        public int CommunicationTimeout
        {
            get
            {
                return (_epsoDevice.ConnectionParameters as Racs4NetConnectionParameters).CommunicationTimeout;
            }
        }
        
        /// <summary>
        /// On success, resets the failure count and refreshes the view before subscribing to its
        /// callbacks. On failure, returns false without subscribing.
        /// </summary>
        public bool Connect()
        {
            _isConnected = _epsoDevice.Connect();

            if (_isConnected)
            {
                _failedDataSendingCount = 0;
                _epsoDevice.UpdateDevice();
                // Handlers are removed before they are attached, so calling Connect twice without
                // Disconnect delivers every callback once.
                _epsoDevice.OnObjectPropertyChanged -= OnObjectPropertyChanged;
                _epsoDevice.DataSendingFailed -= EpsoDeviceDataSendingFailed;
                _epsoDevice.DataSendingSucceeded -= EpsoDeviceDataSendingSucceeded;
                _epsoDevice.OnObjectPropertyChanged += OnObjectPropertyChanged;
                _epsoDevice.DataSendingFailed += EpsoDeviceDataSendingFailed;
                _epsoDevice.DataSendingSucceeded += EpsoDeviceDataSendingSucceeded;
                return true;
            }

            return _isConnected;
        }

        /// <summary>
        /// Example: failures one to four only raise the count; the fifth makes it 5, so
        /// DeviceConnectionLost disconnects and raises ConnectionLost.
        /// </summary>
        private void EpsoDeviceDataSendingFailed(int handle, int errorCode)
        {
            _failedDataSendingCount++;

            // Uses >= so that further failures after the fifth raise the lost event again, once
            // per failure, until a success or a connect resets the count.
            if (_failedDataSendingCount >= NUMBER_OF_FAIL_CAUSED_CONNECTION_LOST)
            {
                DeviceConnectionLost();
            }
        }

        /// <summary>
        /// Disconnect runs first, so the handlers are detached and the view is disposed before
        /// ConnectionLost subscribers run.
        /// </summary>
        private void DeviceConnectionLost()
        {
            Disconnect();
            RaiseConnectionLostEvent();
        }

        private void RaiseConnectionLostEvent()
        {
            if (ConnectionLost != null)
            {
                ConnectionLost(new DeviceConnectionLostEventArgs(this));
            }
        }

        /// <summary>
        /// Any success clears the streak, so only consecutive failures count toward the limit.
        /// </summary>
        private void EpsoDeviceDataSendingSucceeded(int handle)
        {
            _failedDataSendingCount = 0;
        }

        /// <summary>
        /// The flag becomes the inverse of the view's result: a successful disconnect leaves it
        /// false and returns false, and a true return means the view reported failure. In both
        /// cases the view is disposed and the handlers are removed.
        /// </summary>
        public bool Disconnect()
        {
            _isConnected = !_epsoDevice.Disconnect();
            (_epsoDevice as IDisposable).Dispose();
            _epsoDevice.OnObjectPropertyChanged -= OnObjectPropertyChanged;
            _epsoDevice.DataSendingFailed -= EpsoDeviceDataSendingFailed;
            _epsoDevice.DataSendingSucceeded -= EpsoDeviceDataSendingSucceeded;
            return _isConnected;
        }

        /// <summary>
        /// Wraps the raw index, property and value in event args, lets the factory turn them into
        /// an object event tied to this device, and raises DeviceObjectEvent.
        /// </summary>
        private void OnObjectPropertyChanged(int objectIndex, string property, string value)
        {
            _logger.Trace("Object property changed. Index: {0}. Property: {1}. Value: {2}".FormatWith(objectIndex, property, value));

            var racsNetDeviceObjectEvent = _racsNetDeviceEventFactory.Create(
                this, new DevicePropertyChangedEventArgs(objectIndex, property, value));

            RaiseDeviceEvent(racsNetDeviceObjectEvent);
        }

        public event DeviceObjectEventHandler DeviceObjectEvent;

        /// <summary>
        /// Nothing is raised when there are no subscribers.
        /// </summary>
        private void RaiseDeviceEvent(IRacsNetDeviceObjectEvent racsNetDeviceObjectEvent)
        {
            if (DeviceObjectEvent != null)
            {
                DeviceObjectEvent(new RacsNetDeviceObjectEventArgs(racsNetDeviceObjectEvent));
            }
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public void Update()
        {
            _epsoDevice.UpdateDevice();
        }

        /// <summary>
        /// If the device was not connected, connects the view only for discovery and disconnects it
        /// afterwards, restoring the starting state. Names found while Update runs are forwarded to
        /// DeviceObjectDiscovered. Exceptions are logged and give false.
        /// </summary>
        public bool LoadDeviceObjects()
        {
            var firstConnected = IsConnected();

            try
            {
                if (!firstConnected)
                {
                    _epsoDevice.Connect();
                }

                // The handler is removed again in finally, so each call reports every discovered
                // object once.
                _epsoDevice.ObjectDiscovered += EpsoDeviceObjectDiscovered;

                _epsoDevice.Update();

                return true;
            }
            catch (Exception exception)
            {
                _logger.Error("Discovery device failed. Reason: {0}".FormatWith(exception.Message));

                return false;
            }
            finally
            {
                _epsoDevice.ObjectDiscovered -= EpsoDeviceObjectDiscovered;
                if (!firstConnected)
                {
                    if (_epsoDevice.IsConnected())
                        _epsoDevice.Disconnect();
                }
            }
        }


        /// <summary>
        /// Passes each discovered object name to subscribers; with none attached, the name is
        /// dropped.
        /// </summary>
        private void EpsoDeviceObjectDiscovered(string objectName)
        {
            if (DeviceObjectDiscovered != null)
            {
                DeviceObjectDiscovered(objectName);
            }
        }

        /// <summary>
        /// Every read creates a new list of wrappers from the factory, so each Find call below
        /// rebuilds it. Changes to the returned list do not reach the view.
        /// </summary>
        public IList<IEpsoDeviceObject> Objects
        {
            get
            {
                return (
                        from o in _epsoDevice.Objects
                        select _deviceObjectFactory.Create(o, _epsoDevice)).
                        ToList();
            }
        }

        /// <summary>
        /// This and the lookups below return the first match in the view's object order, or null
        /// when nothing matches.
        /// </summary>
        public IEpsoDeviceObject FindObjectByIndex(int index)
        {
            return Objects.FirstOrDefault(o => o.Info.Index == index);
        }

        public IEpsoDeviceObject FindObjectByName(string name)
        {
            return Objects.FirstOrDefault(o => o.Info.Name.Equals(name));
        }

        public IEpsoDeviceObject FindObjectByDescription(string description)
        {
            return Objects.FirstOrDefault(o => o.Info.Description.Equals(description));
        }

        public IOutput FindOutputByName(string name)
        {
            return Outputs.FirstOrDefault(o => o.Info.Name.Equals(name));
        }

        public IDisplay FindDisplayByName(string name)
        {
            return Displays.FirstOrDefault(d => d.Info.Name.Equals(name));
        }

        public IOutput FindOutputByDescription(string description)
        {
            return Outputs.FirstOrDefault(o => o.Info.Description.Equals(description));
        }

        public IDisplay FindDisplayByDescription(string description)
        {
            return Displays.FirstOrDefault(d => d.Info.Description.Equals(description));
        }

        public ILed FindLed(string description)
        {
            return Leds.FirstOrDefault(o => o.Info.Description.Equals(description));
        }

        /// <summary>
        /// Outputs already creates Buzzer instances for buzzer-function outputs, so the type test
        /// picks those. A match that is not a buzzer yields null.
        /// </summary>
        public IBuzzer FindBuzzer(string description)
        {
            return Outputs.FirstOrDefault(o => o is IBuzzer && o.Info.Description.Equals(description)) as IBuzzer;
        }

        /// <summary>
        /// Adds one GenericObjectView per stored object, with its class parsed from the name. The
        /// default function is written as eight uppercase hex digits, so 255 becomes "000000FF".
        /// Existing objects are not cleared, so a second call adds them again.
        /// </summary>
        public void InitializeObjects(IList<DeviceObject> objects)
        {
            foreach (var o in objects)
            {
                _logger.Trace(">>>> Object initialized: Name: {0}; Index: {1}. Type: {2}. Default function: {3}".FormatWith
                    (o.Name, o.Index, o.Type, o.DefaultFunction.ToString()));
                var obj = new GenericObjectView(ObjectClass.Parse(o.Name), o.Index)
                    {
                    Name = o.Name,
                    Description = o.Description,
                    DefaultFunction = o.DefaultFunction.ToString("X8"),
                    ObjectType = o.Type.ToString(),
                    Comment = o.Comment,
                    Reporting = o.Reporting,
                    Position = o.Position
                    };
                _epsoDevice.Objects.Add(obj);
            }
        }

        /// <summary>
        /// Unlike the overload above, the default function uses plain ToString instead of hex
        /// formatting, and Reporting and Position are left unset.
        /// </summary>
        public void InitializeObjects(IList<IEpsoDeviceObject> objects)
        {
            foreach (var o in objects)
            {
                _logger.Trace(">>>> Object initialized: Name: {0}; Index: {1}. Type: {2}. Default function: {3}".FormatWith
                    (o.Info.Name, o.Info.Index, o.Info.Type, o.Info.DefaultFunction.ToString()));
                var obj = new GenericObjectView(ObjectClass.Parse(o.Info.Name), o.Info.Index)
                {
                    Name = o.Info.Name,
                    Description = o.Info.Description,
                    DefaultFunction = o.Info.DefaultFunction.ToString(),
                    ObjectType = o.Info.Type,
                    Comment = o.Info.Comment,
                };
                _epsoDevice.Objects.Add(obj);
            }
        }

        #region Private properties.

        /// <summary>
        /// Filters the view's objects by display class code and wraps each in a new Display on
        /// every read.
        /// </summary>
        private IEnumerable<IDisplay> Displays
        {
            get
            {
                return (
                        from o in _epsoDevice.Objects.Where(obj => obj.ClassCode == ObjectClassCode.CLS_DISPLAY).ToList()
                        select new Display(o, _epsoDevice)).ToList();
            }
        }

        /// <summary>
        /// Output-class objects whose default function reports a buzzer become Buzzer; the rest
        /// become Output.
        /// </summary>
        private IEnumerable<IOutput> Outputs
        {
            get
            {
                return (
                        from o in _epsoDevice.Objects.Where(obj => obj.ClassCode == ObjectClassCode.CLS_OUTPUT).ToList()
                        select !new EpsoObjectFunction(o.DefaultFunction).IsBuzzer() ?
                                new Output(o, _epsoDevice) :
                                new Buzzer(o, _epsoDevice)
                               ).ToList();
            }
        }

        /// <summary>
        /// Output-class objects whose default function reports a LED, wrapped as Led; the same
        /// objects also appear in Outputs.
        /// </summary>
        private IEnumerable<ILed> Leds
        {
            get
            {
                return (
                        from o in _epsoDevice.Objects.Where(
                            obj => obj.ClassCode == ObjectClassCode.CLS_OUTPUT &&
                                   new EpsoObjectFunction(obj.DefaultFunction).IsLed()).ToList()
                        select new Led(o, _epsoDevice)).ToList();
            }
        }

        #endregion

        #endregion
    }
}
