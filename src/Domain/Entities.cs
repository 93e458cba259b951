using System.Collections.Generic;

namespace Dratara.Domain.Common.Entities
{
    /// <summary>
    /// A device as the database records it.
    /// </summary>
    public class Device
    {
        public string ExternalAddress { get; set; }

        /// <summary>
        /// The device's port.
        /// </summary>
        public int InternalAddress { get; set; }

        public string CommunicationKey { get; set; }

        public int CommunicationTimeout { get; set; }

        public IList<DeviceObject> Objects { get; set; } = new List<DeviceObject>();
    }

    /// <summary>
    /// An object of a recorded device. Name starts with its class (see ObjectClass.Parse).
    /// </summary>
    public class DeviceObject
    {
        public string Name { get; set; }

        public int Index { get; set; }

        public int Type { get; set; }

        public int DefaultFunction { get; set; }

        public string Description { get; set; }

        public string Comment { get; set; }

        public bool Reporting { get; set; }

        public int Position { get; set; }

        public Device Device { get; set; }
    }
}
