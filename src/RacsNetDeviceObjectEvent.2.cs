using System;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    /// <summary>
    /// Common state for a change on one device object. Object and Value are null on unknown events.
    /// </summary>
    public abstract class RacsNetDeviceObjectEvent : IRacsNetDeviceObjectEvent
    {
        private readonly IRacsNetDevice _device;
        private readonly IEpsoDeviceObject _object;
        private readonly IDeviceObjectValue _value;

        public abstract DeviceObjectEventType EventType { get; }

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        protected RacsNetDeviceObjectEvent(IRacsNetDevice device, IEpsoDeviceObject @object, IDeviceObjectValue value)
        {
            _device = device;
            _object = @object;
            _value = value;
        }

        public IRacsNetDevice Device { get { return _device; } }
        public IEpsoDeviceObject Object { get { return _object; } }
        public IDeviceObjectValue Value { get { return _value; } }
    }
}
