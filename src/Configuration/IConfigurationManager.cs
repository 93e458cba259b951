using System.Configuration;

namespace Dratara.Infrastructure.Configuration.Core
{
    /// <summary>
    /// The program's settings; the caller hands them in. A missing key reads as null.
    /// </summary>
    public interface IConfigurationManager
    {
        KeyValueConfigurationCollection AppSettings { get; }
    }
}
