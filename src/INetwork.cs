/*
 * Network contract for RACS devices: it is initialized from the configured devices, holds the live
 * device list, and discovers, finds or connects to a device by address, port, communication
 * password and timeout. As an IRacsNetDeviceListObserver it can be registered with a list monitor.
 * Its events report device-object activity, discovery progress, and lost or restored connections.
 */
using System.Collections.Generic;
using Dratara.Domain.Common.Entities;
using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;
using Dratara.Racs.Domain.MainModule.Dto;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface INetwork : IRacsNetDeviceListObserver
    {
        void Dispose();

        List<IRacsNetDevice> Devices { get; }

        void Initialize(IList<Device> devices);
        DeviceData DiscoveryDevice(string deviceAddress, ushort devicePort, string communicationPassword, int communicationTimeout);
        IRacsNetDevice FindDevice(string address);
        IRacsNetDevice ConnectToDevice(string deviceAddress, ushort devicePort, string communicationPassword, int communicationTimeout);
        
        event DeviceObjectEventHandler DeviceObjectEvent;
        event DeviceObjectDiscoveryProgressChanged DiscoveryProgressChanged;
        event DeviceConnectionLostEventHandler DeviceConnectionLost;
        event DeviceConnectionRestoredEventHandler DeviceConnectionRestored;

        /// <summary>
        /// Lets another party fire DeviceConnectionRestored for a given device.
        /// </summary>
        void RaiseDeviceConnectionRestoredEvent(IRacsNetDevice device);
    }
}
