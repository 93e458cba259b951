/*
 * Factory contract that wraps an object view and its parent device view into one device object.
 */
using Dratara.Infrastructure.Communication.Epso3Net.Views;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IEpsoDeviceObjectFactory
    {
        IEpsoDeviceObject Create(IEpsoObjectView innerDeviceObject, IEpsoDeviceView parentDevice);
    }
}
