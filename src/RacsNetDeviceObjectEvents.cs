/*
 * Defines three concrete device-object events, one per supported object kind, each pairing a fixed
 * event type with a typed status value. Each constructor hands the value to the base class and
 * also keeps it in a field of its exact type, so Value returns it without a cast.
 */
using Dratara.Domain.Common;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class RacsNetFactorReadEvent : RacsNetDeviceObjectEvent
    {
        private readonly EpsoCredentialDataInputStatusValue _presentValue;

        public RacsNetFactorReadEvent(IRacsNetDevice device, IEpsoDeviceObject @object, EpsoCredentialDataInputStatusValue presentValue) :
            base(device, @object, presentValue)
        {
            _presentValue = presentValue;
        }

        /// <summary>
        /// The event type is fixed per class, so consumers can switch on EventType instead of
        /// testing the runtime type; the factory builds this class for credential data input
        /// objects.
        /// </summary>
        public override DeviceObjectEventType EventType
        {
            get { return DeviceObjectEventType.FactorRead; }
        }

        public EpsoCredentialDataInputStatusValue Value { get { return _presentValue; } }
    }

    public class RacsNetInputTriggeredEvent : RacsNetDeviceObjectEvent
    {
        private readonly EpsoInputStatusValue _presentValue;

        public RacsNetInputTriggeredEvent(IRacsNetDevice device, IEpsoDeviceObject @object, EpsoInputStatusValue presentValue) :
            base(device, @object, presentValue)
        {
            _presentValue = presentValue;
        }

        public override DeviceObjectEventType EventType
        {
            get { return DeviceObjectEventType.InputTriggered; }
        }

        public EpsoInputStatusValue Value { get { return _presentValue; } }
    }

    public class RacsNetKeyPressedEvent : RacsNetDeviceObjectEvent
    {
        private readonly EpsoKeypadStatusValue _presentValue;

        public RacsNetKeyPressedEvent(IRacsNetDevice device, IEpsoDeviceObject @object, EpsoKeypadStatusValue presentValue) :
            base(device, @object, presentValue)
        {
            _presentValue = presentValue;
        }

        /// <summary>
        /// Pairs with the keypad status value; like the other two events it holds one value and no
        /// other state.
        /// </summary>
        public override DeviceObjectEventType EventType
        {
            get { return DeviceObjectEventType.KeyPressed; }
        }

        public EpsoKeypadStatusValue Value { get { return _presentValue; } }
    }
}
