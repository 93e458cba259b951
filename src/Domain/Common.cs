namespace Dratara.Domain.Common
{
    /// <summary>
    /// Kind of a device object, one per controller object class.
    /// </summary>
    public enum DeviceObjectKind
    {
        Admin,
        System,
        Input,
        Output,
        Display,
        Cdi,
        Keypad
    }

    /// <summary>
    /// State of a device object as its status text reports it.
    /// </summary>
    public enum ObjectState
    {
        OK,
        NO,
        Offline,
        Failure,
        Read
    }
}
