using System;

namespace Dratara.Infrastructure.Communication.DeviceBus
{
    /// <summary>
    /// A device could not be reached or did not accept the connection.
    /// </summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}
