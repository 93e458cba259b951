/*
 * Buzzer contract: an output device object that sounds timed, repeated buzzes or one of four fixed
 * signal patterns.
 */
using Dratara.Infrastructure.Communication.DeviceBus.Objects;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IBuzzer : IOutput, IEpsoDeviceObject
    {
        void Buzz(BuzzTime buzzTime, int repeatCount);
        void Ok();
        void Error();
        void Deny();
        void Continue();
    }
}
