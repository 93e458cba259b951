/*
 * Factory contract that turns a device property change into a device-object event.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetDeviceEventFactory
    {
        IRacsNetDeviceObjectEvent Create(IRacsNetDevice device, DevicePropertyChangedEventArgs args);
    }
}
