// Stand-in for the access-control devices themselves, which are not here: simulated devices that
// the example and the tests register at loopback addresses (127.0.0.x). A device answers the views
// connected to it (RacsEpsoDeviceView.cs), keeps each object's property values, logs the SV writes
// it receives, and reports changes made on its side (an input, a card read, a key) to its views.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dratara.Domain.Common.Entities;
using Dratara.Infrastructure.Communication.Epso3Net.Views;
using Dratara.Infrastructure.Communication.Racs4Net;

namespace Stubs
{
    public class SimulatedObject
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private readonly List<string> _writes = new List<string>();

        /// <param name="name">Class prefix and number, as in "IN1" (see ObjectClass.Parse).</param>
        /// <param name="type">The object type as hex text.</param>
        /// <param name="defaultFunction">The default function as 8 hex digits.</param>
        public SimulatedObject(int index, string name, string description, string type, string defaultFunction, string statusValue = "")
        {
            Index = index;
            Name = name;
            Description = description;
            Type = type;
            DefaultFunction = defaultFunction;
            _properties["SV"] = statusValue;
        }

        public int Index { get; }
        public string Name { get; }
        public string Description { get; }
        public string Type { get; }
        public string DefaultFunction { get; }

        /// <summary>
        /// The values written to this object, in the order they arrived.
        /// </summary>
        public IList<string> Writes
        {
            get { lock (_writes) return _writes.ToList(); }
        }

        internal string this[string property]
        {
            get { lock (_writes) return _properties.TryGetValue(property, out var value) ? value : null; }
            set { lock (_writes) _properties[property] = value; }
        }

        internal void Write(string property, string value)
        {
            lock (_writes)
            {
                _properties[property] = value;
                _writes.Add(value);
            }
        }
    }

    public class SimulatedDevice
    {
        private readonly List<RacsEpsoDeviceView> _views = new List<RacsEpsoDeviceView>();

        public SimulatedDevice(string address, ushort port, string communicationKey, params SimulatedObject[] objects)
        {
            Address = address;
            Port = port;
            CommunicationKey = communicationKey;
            Objects = objects;
        }

        public string Address { get; }
        public ushort Port { get; }
        public string CommunicationKey { get; }
        public IList<SimulatedObject> Objects { get; }
        public bool Online { get; set; } = true;

        public byte Id { get; set; }
        public string Firmware { get; set; }
        public string Hardware { get; set; }
        public string SerialNumber { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The transport of the view that last connected to this device.
        /// </summary>
        public Racs4NetManager Transport { get; private set; }

        public SimulatedObject this[string name]
        {
            get { return Objects.First(o => o.Name == name); }
        }

        /// <summary>
        /// A change made on the device's side: the value is stored and, while the device is
        /// online, reported to every connected view.
        /// </summary>
        public void Change(string objectName, string property, string value)
        {
            var changed = this[objectName];
            changed[property] = value;
            if (!Online)
            {
                return;
            }
            RacsEpsoDeviceView[] views;
            lock (_views)
            {
                views = _views.ToArray();
            }
            foreach (var view in views)
            {
                view.RaiseObjectPropertyChanged(changed.Index, property, value);
            }
        }

        /// <summary>
        /// The database record that describes this device and its objects.
        /// </summary>
        public Device ToRecord(int communicationTimeout = 1000)
        {
            var record = new Device
            {
                ExternalAddress = Address,
                InternalAddress = Port,
                CommunicationKey = CommunicationKey,
                CommunicationTimeout = communicationTimeout
            };
            foreach (var o in Objects)
            {
                record.Objects.Add(new DeviceObject
                {
                    Name = o.Name,
                    Index = o.Index,
                    Description = o.Description,
                    Type = int.Parse(o.Type, NumberStyles.HexNumber),
                    DefaultFunction = int.Parse(o.DefaultFunction, NumberStyles.HexNumber),
                    Device = record
                });
            }
            return record;
        }

        internal string Read(int objectIndex, string property)
        {
            return Objects.First(o => o.Index == objectIndex)[property];
        }

        internal void Write(int objectIndex, string property, string value)
        {
            Objects.First(o => o.Index == objectIndex).Write(property, value);
        }

        internal void Connected(RacsEpsoDeviceView view, Racs4NetManager transport)
        {
            lock (_views) _views.Add(view);
            Transport = transport;
        }

        internal void Disconnected(RacsEpsoDeviceView view)
        {
            lock (_views) _views.Remove(view);
        }
    }

    /// <summary>
    /// The devices on the simulated network, by address.
    /// </summary>
    public static class SimulatedDevices
    {
        private static readonly ConcurrentDictionary<string, SimulatedDevice> Devices = new ConcurrentDictionary<string, SimulatedDevice>();

        public static IEnumerable<SimulatedDevice> All
        {
            get { return Devices.Values; }
        }

        public static SimulatedDevice Register(SimulatedDevice device)
        {
            Devices[device.Address] = device;
            return device;
        }

        public static void Unregister(string address)
        {
            Devices.TryRemove(address, out _);
        }

        public static SimulatedDevice Find(string address)
        {
            return Devices.TryGetValue(address, out var device) ? device : null;
        }
    }
}
