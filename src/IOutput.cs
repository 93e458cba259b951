/*
 * Output contract: switch on with an optional pattern and priority, or switch off.
 */
using Dratara.Infrastructure.Communication.DeviceBus.Objects;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IOutput : IEpsoDeviceObject
    {
        void SwitchOn(string pattern = "", OutputPriority priority = OutputPriority.Normal);
        void SwitchOff();
    }
}
