/*
 * Discovery contract: searches the network with the given connection parameters and returns the
 * devices it finds.
 */
using System.Collections.Generic;
using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetNetworkDiscovery
    {
        IList<IRacsNetDevice> Find(Racs4NetConnectionParameters connectionParameters);
    }
}
