/*
 * Finds devices reachable with the given connection parameters and wraps each found view in a
 * RacsNetDevice.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    using System.Collections.Generic;
    using System.Linq;

    using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;
    using Dratara.Infrastructure.Communication.Epso3Net.Core.Finder;
    using Dratara.Infrastructure.Communication.Epso3Net.Views;
    using Dratara.Infrastructure.VirtualController.Core;

    public class RacsNetNetworkDiscovery : IRacsNetNetworkDiscovery
    {
         /// <summary>
         /// Returns a new list in the finder's order; none of the returned devices is connected by
         /// this method.
         /// </summary>
         public IList<IRacsNetDevice> Find(Racs4NetConnectionParameters connectionParameters)
        {
            var devices = new RacsEpsoDeviceFinder(connectionParameters).Find();

            return devices.Select(
                epsoDevice =>
                    {
                        return (IRacsNetDevice)new RacsNetDevice(epsoDevice);
                    }).ToList();
        }
    }
}
