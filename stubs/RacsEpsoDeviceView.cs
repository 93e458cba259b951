// Stand-in for the maker's device view (RacsEpsoDeviceView): one controller on the network,
// answered by the simulated device registered at the connection parameters' address
// (SimulatedDevices.cs). No traffic leaves the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;
using Dratara.Infrastructure.Utils.Extensions;
using Stubs;

namespace Dratara.Infrastructure.Communication.Epso3Net.Views
{
    public class RacsEpsoDeviceView : IEpsoDeviceView, IDisposable
    {
        private const int ERROR_NO_ANSWER = 1;

        private readonly Racs4NetConnectionParameters _connectionParameters;
        private readonly List<IEpsoObjectView> _objects = new List<IEpsoObjectView>();
        private bool _isConnected;
        private int _lastHandle;

        public RacsEpsoDeviceView(Racs4NetConnectionParameters connectionParameters)
        {
            _connectionParameters = connectionParameters;
        }

        public event Action<int, string, string> OnObjectPropertyChanged;
        public event Action<int, int> DataSendingFailed;
        public event Action<int> DataSendingSucceeded;
        public event Action<string> ObjectDiscovered;

        public byte Id { get; private set; }
        public string DeviceIpPort { get; private set; }
        public string Firmware { get; private set; }
        public string Hardware { get; private set; }
        public string SerialNumber { get; private set; }
        public string Comment { get; private set; }
        public string Description { get; private set; }
        public int NumberOfObjects { get; private set; }

        public object ConnectionParameters
        {
            get { return _connectionParameters; }
        }

        public IList<IEpsoObjectView> Objects
        {
            get { return _objects; }
        }

        private SimulatedDevice Device
        {
            get { return SimulatedDevices.Find(_connectionParameters.IPAddress); }
        }

        /// <summary>
        /// The device while this view is connected to it and it is online; otherwise null.
        /// </summary>
        private SimulatedDevice AnsweringDevice
        {
            get
            {
                var device = Device;
                return _isConnected && device?.Online == true ? device : null;
            }
        }

        /// <summary>
        /// Succeeds when an online device is registered at the address and port, the transport has
        /// a listen slot, and its key is the device's key (padded to 16, as the network pads it).
        /// </summary>
        public bool Connect()
        {
            var device = Device;
            var transport = _connectionParameters.Racs4NetManager;
            _isConnected = device != null && device.Online && device.Port == _connectionParameters.Port &&
                           transport != null && transport.ListenSlot != null &&
                           Encoding.ASCII.GetBytes(device.CommunicationKey.PadRight(16)).SequenceEqual(transport.SecretKey);
            if (_isConnected)
            {
                device.Connected(this, transport);
            }
            return _isConnected;
        }

        public bool Disconnect()
        {
            _isConnected = false;
            Device?.Disconnected(this);
            return true;
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public void UpdateDevice()
        {
            var device = Device;
            Id = device.Id;
            DeviceIpPort = device.Address + ":" + device.Port;
            Firmware = device.Firmware;
            Hardware = device.Hardware;
            SerialNumber = device.SerialNumber;
            Comment = device.Comment;
            Description = device.Description;
            NumberOfObjects = device.Objects.Count;
        }

        public void Update()
        {
            _objects.Clear();
            foreach (var o in Device.Objects)
            {
                _objects.Add(new GenericObjectView(ObjectClass.Parse(o.Name), o.Index)
                {
                    Name = o.Name,
                    Description = o.Description,
                    ObjectType = o.Type,
                    DefaultFunction = o.DefaultFunction
                });
                ObjectDiscovered?.Invoke(o.Name);
            }
        }

        public bool ReadObjectProperty(int objectIndex, string property, out string value)
        {
            var device = AnsweringDevice;
            if (device == null)
            {
                value = NoAnswer();
                return false;
            }
            value = device.Read(objectIndex, property);
            return true;
        }

        public bool SetObjectProperty(int objectIndex, string property, ref string value)
        {
            var handle = ++_lastHandle;
            var device = AnsweringDevice;
            if (device == null)
            {
                value = NoAnswer();
                DataSendingFailed?.Invoke(handle, ERROR_NO_ANSWER);
                return false;
            }
            device.Write(objectIndex, property, value);
            DataSendingSucceeded?.Invoke(handle);
            return true;
        }

        /// <summary>
        /// Called by the device for a change made on its side.
        /// </summary>
        internal void RaiseObjectPropertyChanged(int objectIndex, string property, string value)
        {
            OnObjectPropertyChanged?.Invoke(objectIndex, property, value);
        }

        private string NoAnswer()
        {
            return "Device {0}:{1} does not answer".FormatWith(_connectionParameters.IPAddress, _connectionParameters.Port);
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
