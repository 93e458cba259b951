/*
 * Observer contract, notified when a device is attached or removed.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetDeviceListObserver
    {
        void Attach(IRacsNetDevice device);
        void Remove(IRacsNetDevice device);
    }
}
