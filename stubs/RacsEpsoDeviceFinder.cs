// Stand-in for the maker's device finder (RacsEpsoDeviceFinder): the devices that answer are the
// online simulated devices registered in SimulatedDevices.
using System.Collections.Generic;
using System.Linq;
using Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation;
using Dratara.Infrastructure.Communication.Epso3Net.Views;
using Stubs;

namespace Dratara.Infrastructure.Communication.Epso3Net.Core.Finder
{
    public class RacsEpsoDeviceFinder
    {
        private readonly Racs4NetConnectionParameters _connectionParameters;

        public RacsEpsoDeviceFinder(Racs4NetConnectionParameters connectionParameters)
        {
            _connectionParameters = connectionParameters;
        }

        /// <summary>
        /// One view per answering device, reached at the device's own address and port with the
        /// given key, timeout and transport.
        /// </summary>
        public IList<IEpsoDeviceView> Find()
        {
            return SimulatedDevices.All
                .Where(device => device.Online)
                .Select(device => (IEpsoDeviceView)new RacsEpsoDeviceView(new Racs4NetConnectionParameters
                {
                    IPAddress = device.Address,
                    Port = device.Port,
                    CommunicationPassword = _connectionParameters.CommunicationPassword,
                    CommunicationTimeout = _connectionParameters.CommunicationTimeout,
                    Racs4NetManager = _connectionParameters.Racs4NetManager
                }))
                .ToList();
        }
    }
}
