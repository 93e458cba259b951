/*
 * Contract for one networked RACS device: its address, port, communication key and timeout,
 * connection control, and the list of device objects it exposes. Objects are either loaded from
 * the device or supplied through InitializeObjects. They are then found by index, name or
 * description, with typed finders for outputs, displays, LEDs and buzzers.
 */
using System.Collections.Generic;
using Dratara.Domain.Common.Entities;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{

    public interface IRacsNetDevice
    {
        event DeviceObjectEventHandler DeviceObjectEvent;
        event DeviceObjectDiscovered DeviceObjectDiscovered;
        event DeviceConnectionLostEventHandler ConnectionLost;

        RacsNetDeviceInfo Info { get; }

        string IPAddress { get; }
        ushort IPPort { get; }
        string CommunicationKey { get; }
        int CommunicationTimeout { get; }

        bool Connect();
        bool Disconnect();
        bool IsConnected();

        void Update();
        bool LoadDeviceObjects();

        //Devices
        IList<IEpsoDeviceObject> Objects { get; }
        IEpsoDeviceObject FindObjectByIndex(int index);
        IEpsoDeviceObject FindObjectByName(string name);
        IEpsoDeviceObject FindObjectByDescription(string description);
        IOutput FindOutputByDescription(string description);
        IDisplay FindDisplayByDescription(string description);
        ILed FindLed(string description);
        IBuzzer FindBuzzer(string description);
        
        void InitializeObjects(IList<DeviceObject> objects);
        void InitializeObjects(IList<IEpsoDeviceObject> objects);
    }

    /// <summary>
    /// Callback signature that names a device object that was discovered.
    /// </summary>
    public delegate void DeviceObjectDiscovered(string objectName);
}
