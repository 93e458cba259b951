/*
 * Carries a discovered device and its objects as plain values with no logic.
 */
using System.Collections.Generic;

namespace Dratara.Racs.Domain.MainModule.Dto
{
    /// <summary>
    /// A discovered device with its objects.
    /// </summary>
    public class DeviceData
    {
        public string Signature { get; set; }
        public string FirmwareRevision { get; set; }
        public string HardwareRevision { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// This list is not initialised here. It stays null until a caller assigns one.
        /// </summary>
        public List<DeviceObjectData> DeviceObjects { get; set; }
    }

    public class DeviceObjectData
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public byte ObjectKind { get; set; }
        public int Type { get; set; }
        public int DefaultFunction { get; set; }
    }
}
