/*
 * Carries events raised by objects on a device. Each event holds the device, the object and the
 * value it reported; all three are fixed at construction and exposed read-only. The abstract base
 * supplies this storage and a virtual EventType that returns None, and each subclass either
 * overrides it or keeps None.
 */
using System;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    /// <summary>
    /// The three references are assigned once in the constructor and never changed afterwards.
    /// Subclasses add only a constructor and, where needed, an EventType override.
    /// </summary>
    public abstract class RacsNetDeviceObjectEvent : IRacsNetDeviceObjectEvent
    {
        private readonly IRacsNetDevice _device;
        private readonly IEpsoDeviceObject _object;
        private readonly IDeviceObjectValue _value;

        /// <summary>
        /// None unless a subclass names its type; None events are accepted and ignored by the
        /// controller.
        /// </summary>
        public virtual DeviceObjectEventType EventType
        {
            get
            {
                return DeviceObjectEventType.None;
            }
        }

        /// <summary>
        /// Protected, so events are built only through subclasses. No argument is checked for null
        /// here.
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

    /// <summary>
    /// Does not override EventType, so it reports None, like the base.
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
        /// Returns Unknown; this is the only override of EventType among these classes.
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
