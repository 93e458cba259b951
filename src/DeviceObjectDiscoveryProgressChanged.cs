/*
 * Callback signature that reports device-object discovery progress as one integer.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public delegate void DeviceObjectDiscoveryProgressChanged(int progress);
}
