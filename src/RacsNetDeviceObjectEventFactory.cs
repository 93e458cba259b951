/*
 * Turns a device property change into a typed event object. It finds the changed object on the
 * device by index, then chooses by the object's kind. Only a status-value change with a non-empty
 * value on an input, credential data input or keypad object yields a specific event, wrapping the
 * raw value in the matching status-value type. Every other case, including an index with no
 * object, returns an unknown event with null object and value.
 */
using System;
using Dratara.Domain.Common;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.Utils.Extensions;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class RacsNetDeviceObjectEventFactory : IRacsNetDeviceEventFactory
    {
        public IRacsNetDeviceObjectEvent Create(IRacsNetDevice device, DevicePropertyChangedEventArgs args)
        {
            IEpsoDeviceObject epsoDeviceObject = device.FindObjectByIndex(args.Index);

            if (epsoDeviceObject == null) return new RacsNetUnknownEvent(device, null, null);

            switch (epsoDeviceObject.Info.Kind)
            {
                case DeviceObjectKind.Input:
                    // Example: an Input object reporting a non-empty status value gives
                    // RacsNetInputTriggeredEvent; the same object changing any other property
                    // breaks out to the unknown event at the end.
                    if (args.PropertyName.Equals(DeviceObjectProperty.STATUS_VALUE) && !args.Value.IsNullOrEmpty())
                    {
                        var value = new EpsoInputStatusValue(args.Value);
                        return new RacsNetInputTriggeredEvent(device, epsoDeviceObject, value);
                    }

                    break;
                case DeviceObjectKind.Cdi:
                    if (args.PropertyName.Equals(DeviceObjectProperty.STATUS_VALUE) && !args.Value.IsNullOrEmpty())
                    {
                        var value = new EpsoCredentialDataInputStatusValue(args.Value);
                        return new RacsNetFactorReadEvent(device, epsoDeviceObject, value);
                    }

                    break;
                case DeviceObjectKind.Keypad:
                    if (args.PropertyName.Equals(DeviceObjectProperty.STATUS_VALUE) && !args.Value.IsNullOrEmpty())
                    {
                        var value = new EpsoKeypadStatusValue(args.Value);
                        return new RacsNetKeyPressedEvent(device, epsoDeviceObject, value);
                    }

                    break;
                default:
                    return new RacsNetUnknownEvent(device, null, null);
            }

            return new RacsNetUnknownEvent(device, null, null);
        }
    }
}
