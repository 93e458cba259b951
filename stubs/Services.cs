// Stand-ins for the outside services the library is handed: a licence validator that always
// refuses (no licence service is here), a database held in memory, and settings given in code
// in place of the settings file.
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Dratara.Domain.Common.Entities;
using Dratara.Infrastructure.Configuration.Core;
using Dratara.Infrastructure.Licensing.Validation;
using Dratara.Infrastructure.VirtualController.Core;

namespace Stubs
{
    public class RefusingLicenseValidator : ILicenseValidator
    {
        public bool IsValid()
        {
            return false;
        }
    }

    public class InMemoryRacsDatabase : IRacsDatabase
    {
        private readonly Dictionary<int, List<Device>> _devices = new Dictionary<int, List<Device>>();

        public void Add(int virtualControllerId, Device device)
        {
            lock (_devices)
            {
                if (!_devices.ContainsKey(virtualControllerId))
                {
                    _devices[virtualControllerId] = new List<Device>();
                }
                _devices[virtualControllerId].Add(device);
            }
        }

        public Device GetDevice(string deviceAddress)
        {
            lock (_devices) return _devices.Values.SelectMany(d => d).FirstOrDefault(d => d.ExternalAddress == deviceAddress);
        }

        public IList<Device> GetDevices(int virtualControllerId)
        {
            lock (_devices) return _devices.TryGetValue(virtualControllerId, out var devices) ? devices.ToList() : new List<Device>();
        }
    }

    public class SettingsConfigurationManager : IConfigurationManager
    {
        public SettingsConfigurationManager(IDictionary<string, string> settings)
        {
            foreach (var setting in settings)
            {
                AppSettings.Add(setting.Key, setting.Value);
            }
        }

        public KeyValueConfigurationCollection AppSettings { get; } = new KeyValueConfigurationCollection();
    }
}
