namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    /// <summary>
    /// Input object; its status value is read through ReadProperty.
    /// </summary>
    public interface IInput : IEpsoDeviceObject
    {
    }
}
