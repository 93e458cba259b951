/*
 * Device-object event contract: the device, the object on it, the object's value and the kind of
 * event.
 */
using Dratara.Infrastructure.Communication.DeviceBus.Objects;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetDeviceObjectEvent
    {
        IRacsNetDevice Device { get; }
        IEpsoDeviceObject Object { get; }

        IDeviceObjectValue Value { get; }
        DeviceObjectEventType EventType { get; }
    }
}
