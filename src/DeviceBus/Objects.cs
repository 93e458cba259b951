namespace Dratara.Infrastructure.Communication.DeviceBus.Objects
{
    public enum BuzzTime
    {
        DEFAULT,
        SHORT,
        MediumLong,
        Long
    }

    /// <summary>
    /// Written in hex after the output pattern.
    /// </summary>
    public enum OutputPriority
    {
        Low = 1,
        Normal = 2
    }

    public enum DeviceObjectEventType
    {
        None,
        Unknown,
        FactorRead,
        InputTriggered,
        KeyPressed,
        Buzz,
        Print
    }

    /// <summary>
    /// A value that a device object reports.
    /// </summary>
    public interface IDeviceObjectValue
    {
    }
}
