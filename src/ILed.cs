/*
 * LED contract: an output device object that can also pulse until told to stop.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface ILed : IOutput, IEpsoDeviceObject
    {
        void StartPulse();
        void StopPulse();
    }
}
