// Stand-in for the maker's encrypted UDP transport (Racs4NetManager), which is not available here.
// It keeps the secret key and the listen slot that the network gives it; the simulated devices
// (SimulatedDevices.cs) answer only a view whose transport holds their key and an open slot.
using System;
using System.Collections.Generic;
using System.Net;

namespace Dratara.Infrastructure.Communication.Racs4Net
{
    public class Racs4NetManager : IDisposable
    {
        public Racs4NetManager(string name, string password, List<string> allowedHosts)
        {
        }

        public byte[] SecretKey { get; private set; }

        /// <summary>
        /// The local address and port the transport listens on; null when no slot is open.
        /// </summary>
        public IPEndPoint ListenSlot { get; private set; }

        public void SetSecretKey(byte[] secretKey)
        {
            SecretKey = secretKey;
        }

        public void CreateListenSlot(IPAddress address, ushort port, bool broadcast)
        {
            ListenSlot = new IPEndPoint(address, port);
        }

        public void DestroyListenSlot()
        {
            ListenSlot = null;
        }

        public void Dispose()
        {
            DestroyListenSlot();
        }
    }
}
