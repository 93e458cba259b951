/*
 * Immutable, serializable pair of a device command's returned text and a flag that marks the
 * command as failed.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    using System;

    [Serializable]
    public class DeviceCommandResult
    {
        private readonly string _data;
        private readonly bool _error;

        /// <summary>
        /// Builds a new instance on every read, with empty data and the error flag set.
        /// </summary>
        public static DeviceCommandResult ErrorResult
        {
            get
            {
                return new DeviceCommandResult(string.Empty, true);
            }
        }

        public DeviceCommandResult(string data, bool error)
        {
            _data = data;
            _error = error;
        }

        public string Data
        {
            get
            {
                return _data;
            }
        }

        public bool Error
        {
            get
            {
                return _error;
            }
        }
    }
}
