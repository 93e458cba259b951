// Joins the library together on simulated devices (stubs/): starts a controller, sends commands,
// changes an input on the device's side, runs one terminal's licence check, then prints what each
// device received and stops. The library's log goes to the console.
using System;
using System.Collections.Generic;
using System.Drawing;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Configuration.Core;
using Dratara.Infrastructure.Licensing.Validation;
using Dratara.Infrastructure.VirtualController.Core;
using Dratara.Infrastructure.VirtualController.RacsNet;
using Dratara.Racs.Domain.MainModule.Entities;
using NLog;
using Stubs;

// Info and higher go to the console, and the logger name is shortened, so entries from a
// controller's Logger show only the last part of the class's full name.
LogManager.Setup().LoadConfiguration(c => c.ForLogger().FilterMinLevel(LogLevel.Info)
    .WriteToConsole("${level:uppercase=true} ${logger:shortName=true}: ${message}"));

// The calls further down pick objects by the third argument, such as "Buzzer" or "Door sensor",
// while Change uses the object's name, "IN1". As EpsoObjectFunction reads "00010002", its upper
// four hex digits 0001 mark a buzzer, and the 0002 in "00020003" marks an LED.
var door = SimulatedDevices.Register(new SimulatedDevice("127.0.0.2", 4001, "door key",
    new SimulatedObject(1, "DSP1", "Display", "10", "00000001"),
    new SimulatedObject(2, "OUT1", "Buzzer", "20", "00010002"),
    new SimulatedObject(3, "OUT2", "Led", "20", "00020003"),
    new SimulatedObject(4, "OUT3", "Lock", "21", "00030004"),
    new SimulatedObject(5, "IN1", "Door sensor", "30", "00000005", "0"))
    { SerialNumber = "SIM-0002", Firmware = "2.1", Description = "Front door" });
// The gate is recorded under controller 1 like the door, so the controller's device list holds it
// even though Online is false.
var gate = SimulatedDevices.Register(new SimulatedDevice("127.0.0.3", 4001, "gate key",
    new SimulatedObject(1, "OUT1", "Gate", "21", "00030001")) { Online = false });

// The 1 passed to Add matches the ID given to the controller record below, which is the number
// GetDevices takes.
var database = new InMemoryRacsDatabase();
database.Add(1, door.ToRecord());
database.Add(1, gate.ToRecord());
var settings = new SettingsConfigurationManager(new Dictionary<string, string> { { "VirtualControllerLocalIPAddress", "127.0.0.1" } });
// One validator instance goes to both the controller and the terminal, so both get their answer
// from the same IsValid.
var licenseValidator = new RefusingLicenseValidator();

var network = new Racs4NetNetwork(settings, new DeviceConnectionRestoreProcess(database));
// VirtualController is set in the initializer so it is already there when Start runs
// InitializeData and then OnStart.
var controller = new ExampleController(network, database, settings, licenseValidator) { VirtualController = new VirtualController { ID = 1 } };
controller.Start();

var text = new DisplayText();
text.SetLine(1, "Welcome", Color.White, Color.DodgerBlue, false);
text.SetLine(2, "Show your card", false);
controller.SetDisplayText(door.Address, "Display", text);
controller.Buzz(door.Address, "Buzzer", BuzzTime.SHORT, 2);
controller.StartPulse(door.Address, "Led");
// OutputPriority.Normal has the value 2.
controller.SwitchOn(door.Address, "Lock", "5:5", OutputPriority.Normal);
// The door's side changes IN1 from its starting "0" to "1" before the read below, which asks for
// that object by its description, "Door sensor".
door.Change("IN1", "SV", "1");

// Only the display and the processing LED are set, both on the door. The other terminal parts keep
// their defaults of null or empty lists.
var terminal = new ExampleTerminal(new VirtualTerminal
{
    Display = new VirtualTerminalObject { DeviceAddress = door.Address, Description = "Display" },
    LedProcessing = new VirtualTerminalObject { DeviceAddress = door.Address, Description = "Led" }
}, controller, licenseValidator);
// The machine passes this event to its current state, the licence check state set in the
// constructor.
terminal.OnNetworkReady();

// The read waits behind the commands queued before it.
Console.WriteLine("Door sensor reads: " + controller.GetInputValue(door.Address, "Door sensor").PresentValue);
// Each value that was written to an object's SV is printed in the order the device's Writes list
// holds it.
foreach (var device in new[] { door, gate })
{
    foreach (var deviceObject in device.Objects)
    {
        foreach (var value in deviceObject.Writes)
        {
            Console.WriteLine("{0} {1} SV <- {2}", device.Address, deviceObject.Name, value);
        }
    }
}

controller.Stop();
// Shutdown flushes NLog's targets, so the last console entries are written before the program
// exits.
LogManager.Shutdown();

/// <summary>
/// Passes its arguments to the base constructor and overrides nothing.
/// </summary>
class ExampleController : RacsNetVirtualController
{
    public ExampleController(INetwork network, IRacsDatabase database, IConfigurationManager settings, ILicenseValidator licenseValidator)
        : base(network, database, settings, licenseValidator)
    {
    }
}

/// <summary>
/// A terminal that starts in its licence check.
/// </summary>
class ExampleTerminal : RacsNetVirtualTerminalStateMachine
{
    public ExampleTerminal(VirtualTerminal terminal, IVirtualController controller, ILicenseValidator licenseValidator)
        : base(terminal, controller, licenseValidator)
    {
        // Disconnected and LicenseCheck are assigned before CurrentState. The first assignment
        // finds no previous state, so no OnStop runs.
        var licenseCheck = new LicenseCheckState(this);
        // The terminal is passed twice because it serves as both the state machine and the actions
        // the state uses.
        Disconnected = new RacsNetVirtualTerminalDisconnectedState(this, this);
        LicenseCheck = licenseCheck;
        CurrentState = licenseCheck;
    }

    /// <summary>
    /// These get-only overrides are filled once in the constructor and never change afterwards.
    /// </summary>
    public override IVirtualTerminalEvents Disconnected { get; }
    public override IVirtualTerminalEvents LicenseCheck { get; }

    class LicenseCheckState : RacsNetVirtualTerminalLicenseCheckState
    {
        public LicenseCheckState(ExampleTerminal fsm) : base(fsm, fsm)
        {
        }

        /// <summary>
        /// What a granted licence leads to is the caller's; the stand-in validator never grants one.
        /// </summary>
        protected override void AllowedByLicense()
        {
        }
    }
}
