namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    /// <summary>
    /// Keypad object; key presses arrive as its status value changes.
    /// </summary>
    public interface IKeypad : IEpsoDeviceObject
    {
    }
}
