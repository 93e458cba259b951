/*
 * Immutable snapshot of a device's identity and descriptive data, filled from the EPSO view each
 * time RacsNetDevice.Info is read. Every property except Address returns its constructor argument
 * unchanged.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    using Dratara.Infrastructure.Utils.Helpers;

    public class RacsNetDeviceInfo
    {
        /// <summary>
        /// The device id is held as a byte, so it ranges from 0 to 255.
        /// </summary>
        private readonly byte _id;
        /// <summary>
        /// Combined address-and-port text as supplied by the view; Address derives the IP part from
        /// it.
        /// </summary>
        private readonly string _addressAndPort;
        private readonly string _firmwareVersion;
        private readonly string _hardwareVersion;
        private readonly string _serialNumber;
        private readonly string _comment;
        private readonly string _description;
        /// <summary>
        /// Object count as reported by the view, not counted from any object list here.
        /// </summary>
        private readonly int _numberOfObjects;

        public RacsNetDeviceInfo(
            byte id, 
            string addressAndPort, 
            string firmwareVersion, 
            string hardwareVersion, 
            string serialNumber,
            string comment,
            string description,
            int numberOfObjects)
        {
            _id = id;
            _addressAndPort = addressAndPort;
            _firmwareVersion = firmwareVersion;
            _hardwareVersion = hardwareVersion;
            _serialNumber = serialNumber;
            _comment = comment;
            _description = description;
            _numberOfObjects = numberOfObjects;
        }

        public byte ID
        {
            get
            {
                return _id;
            }
        }

        public string AddressAndPort
        {
            get
            {
                return _addressAndPort;
            }
        }

        /// <summary>
        /// Parses the stored text with IpAddressAndPort on every read and returns only its IP part.
        /// Nothing is cached, and malformed text is handled however that helper handles it.
        /// </summary>
        public string Address
        {
            get { return new IpAddressAndPort(_addressAndPort).IpAddress; }
        }

        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
        }

        public string HardwareVersion
        {
            get
            {
                return _hardwareVersion;
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }

        public string Comment
        {
            get
            {
                return _comment;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public int NumberOfObjects
        {
            get
            {
                return _numberOfObjects;
            }
        }
    }
}
