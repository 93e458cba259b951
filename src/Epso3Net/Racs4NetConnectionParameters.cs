using Dratara.Infrastructure.Communication.Racs4Net;

namespace Dratara.Infrastructure.Communication.Epso3Net.Core.Communication.Implementation
{
    /// <summary>
    /// Where and how to reach one device: its address and port, its key, the timeout, and the
    /// transport that carries the traffic.
    /// </summary>
    public class Racs4NetConnectionParameters
    {
        public string IPAddress { get; set; }
        public ushort Port { get; set; }
        public string CommunicationPassword { get; set; }
        public int CommunicationTimeout { get; set; }
        public Racs4NetManager Racs4NetManager { get; set; }
    }
}
