/*
 * Monitor contract for attaching and removing devices and for registering observers of those
 * changes.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetDeviceListMonitor
    {
        void Attach(IRacsNetDevice device);
        void Remove(IRacsNetDevice device);
        
        void RegistryObserver(IRacsNetDeviceListObserver observer);
    }
}
