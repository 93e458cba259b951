using Dratara.Infrastructure.Communication.DeviceBus.Objects;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    /// <summary>
    /// There is no EventType override, so the type comes from RacsNetDeviceObjectEvent.
    /// </summary>
    public class RacsNetDoorUnlockEvent : RacsNetDeviceObjectEvent
    {
        public RacsNetDoorUnlockEvent(IRacsNetDevice device, IEpsoDeviceObject obj, IDeviceObjectValue value) 
            : base(device, obj, value)
        {
        }
    }

    public class RacsNetUnknownEvent : RacsNetDeviceObjectEvent
    {
        public RacsNetUnknownEvent(IRacsNetDevice device, IEpsoDeviceObject obj, IDeviceObjectValue value)
            : base(device, obj, value)
        {
        }

        #region Overrides of DeviceObjectEvent

        /// <summary>
        /// Always Unknown, whatever device, object or value the event carries.
        /// </summary>
        public override DeviceObjectEventType EventType
        {
            get
            {
                return DeviceObjectEventType.Unknown;
            }
        }

        #endregion
    }
}
