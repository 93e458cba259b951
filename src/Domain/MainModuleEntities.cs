using System.Collections.Generic;
using Dratara.Domain.Common.Entities;

namespace Dratara.Racs.Domain.MainModule.Entities
{
    /// <summary>
    /// A virtual controller record; its ID selects the devices it drives.
    /// </summary>
    public class VirtualController
    {
        public int ID { get; set; }
    }

    /// <summary>
    /// A terminal built from objects of the controller's devices. Display, buzzer and LEDs are
    /// optional.
    /// </summary>
    public class VirtualTerminal
    {
        public VirtualTerminalObject Display { get; set; }
        public VirtualTerminalObject Buzzer { get; set; }
        public VirtualTerminalObject LedProcessing { get; set; }
        public VirtualTerminalObject LedSuccess { get; set; }
        public VirtualTerminalObject LedError { get; set; }
        public IList<VirtualTerminalOutput> Outputs { get; set; } = new List<VirtualTerminalOutput>();
        public IList<VirtualTerminalFunctionKey> FunctionKeys { get; set; } = new List<VirtualTerminalFunctionKey>();
        public IList<VirtualTerminalInput> Inputs { get; set; } = new List<VirtualTerminalInput>();
    }

    /// <summary>
    /// One device object used by a terminal, addressed by its device address and description.
    /// </summary>
    public class VirtualTerminalObject
    {
        public string DeviceAddress { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// An output that a terminal function switches, with its pattern and priority.
    /// </summary>
    public class VirtualTerminalOutput
    {
        public int FunctionCode { get; set; }
        public int Priority { get; set; }
        public int TriggeringMode { get; set; }
        public string Pattern { get; set; }
        public DeviceObject DeviceObject { get; set; }

        public string GetPattern()
        {
            return Pattern;
        }
    }

    public class VirtualTerminalFunctionKey
    {
        public short KeyCode { get; set; }
    }

    public class VirtualTerminalInput
    {
        public DeviceObject DeviceObject { get; set; }
    }
}
