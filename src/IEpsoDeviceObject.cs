/*
 * Base device-object contract: descriptive info, plus reading and writing named properties as
 * strings.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IEpsoDeviceObject
    {
        DeviceObjectInfo Info { get; }
        DeviceCommandResult ReadProperty(string property);
        bool SetProperty(string property, string value);
    }
}
