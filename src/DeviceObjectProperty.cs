/*
 * Holds the property code used to read an object's status value.
 */
namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public class DeviceObjectProperty
    {
        public const string STATUS_VALUE = "SV";
    }
}
