/*
 * Translates the object class codes reported by the device protocol into the domain's object
 * kinds, one to one for the seven listed classes. Any other class code throws
 * ArgumentOutOfRangeException, so callers may pass only those seven.
 */
using System;
using Dratara.Domain.Common;
using Dratara.Infrastructure.Communication.Epso3Net.Views;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public static class DeviceObjectKindParser
    {
        public static DeviceObjectKind ObjectKindFromEpsoClass(ObjectClassCode classCode)
        {
            switch (classCode)
            {
                case ObjectClassCode.CLS_ADMIN: return DeviceObjectKind.Admin;
                case ObjectClassCode.CLS_SYSTEM: return DeviceObjectKind.System;
                case ObjectClassCode.CLS_INPUT: return DeviceObjectKind.Input;
                case ObjectClassCode.CLS_OUTPUT: return DeviceObjectKind.Output;
                case ObjectClassCode.CLS_DISPLAY: return DeviceObjectKind.Display;
                case ObjectClassCode.CLS_CDI: return DeviceObjectKind.Cdi;
                case ObjectClassCode.CLS_KEYPAD: return DeviceObjectKind.Keypad;
                default:
                    // An unlisted code fails here instead of mapping to a default kind.
                    throw new ArgumentOutOfRangeException("classCode");
            }
        }
    }
}
