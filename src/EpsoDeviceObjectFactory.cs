/*
 * Chooses the wrapper type for a device object from its class code. Admin and system objects share
 * the general wrapper, while input, output, display, Cdi and keypad objects each get their own
 * type. Any other class code throws ArgumentOutOfRangeException, matching DeviceObjectKindParser,
 * which accepts the same seven codes.
 */
using System;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso3Net.Views;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class EpsoDeviceObjectFactory : IEpsoDeviceObjectFactory
    {
        public IEpsoDeviceObject Create(IEpsoObjectView innerDeviceObject, IEpsoDeviceView parentDevice)
        {
            switch (innerDeviceObject.ClassCode)
            {
                // Admin and system objects are both given the general wrapper rather than a class
                // of their own.
                case ObjectClassCode.CLS_ADMIN:
                    return new GeneralEpsoDeviceObject(innerDeviceObject, parentDevice);
                case ObjectClassCode.CLS_SYSTEM:
                    return new GeneralEpsoDeviceObject(innerDeviceObject, parentDevice);
                case ObjectClassCode.CLS_INPUT:
                    return new Input(innerDeviceObject, parentDevice);
                case ObjectClassCode.CLS_OUTPUT:
                    return new Output(innerDeviceObject, parentDevice);
                case ObjectClassCode.CLS_DISPLAY:
                    return new Display(innerDeviceObject, parentDevice);
                case ObjectClassCode.CLS_CDI:
                    return new Cdi(innerDeviceObject, parentDevice);
                case ObjectClassCode.CLS_KEYPAD:
                    return new Keypad(innerDeviceObject, parentDevice);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
