using System.Collections.Generic;
using Dratara.Domain.Common.Entities;

namespace Dratara.Infrastructure.VirtualController.Core
{
    /// <summary>
    /// The device records; the caller hands the database in.
    /// </summary>
    public interface IRacsDatabase
    {
        /// <summary>
        /// The device recorded at this address, or null.
        /// </summary>
        Device GetDevice(string deviceAddress);

        /// <summary>
        /// The devices of one virtual controller.
        /// </summary>
        IList<Device> GetDevices(int virtualControllerId);
    }
}
