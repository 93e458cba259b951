/*
 * Contract for a process that restores device connections over a network and tracks devices by
 * address.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IDeviceConnectionRestoreProcess
    {
        bool Run(INetwork network);
        bool Stop();
        void AddDevice(string deviceAddress);
    }
}
