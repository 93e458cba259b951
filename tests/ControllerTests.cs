/*
 * Drives the controller and a minimal terminal state machine against simulated devices. The tests
 * cover start loading only this controller's devices, connection loss and restore being reported,
 * and stop silencing both the device side and the command side. They also cover the terminal's
 * licence check, state changes, event forwarding, buzzer, LED, output and finder actions.
 * TestTerminal overrides Disconnected and LicenseCheck and records what its licence-check state
 * receives. Terminal binds one device's display, buzzer, LEDs, outputs, function key and input
 * into such a terminal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.VirtualController.Core;
using Dratara.Infrastructure.VirtualController.RacsNet;
using Dratara.Racs.Domain.MainModule.Entities;
using Stubs;
using Xunit;

namespace RacsNet.Tests
{
    /// <summary>
    /// The smallest terminal state machine and licence-check state a caller would write; it starts
    /// in the licence check, and the state records the device events that reach it.
    /// </summary>
    class TestTerminal : RacsNetVirtualTerminalStateMachine
    {
        /// <summary>
        /// The base receives RefusingLicenseValidator, so every licence check this terminal runs is
        /// refused. The licence-check state is built inside the constructor because it needs this;
        /// it is both LicenseCheck and the starting CurrentState, so tests can compare them with
        /// Assert.Same.
        /// </summary>
        public TestTerminal(VirtualTerminal terminal, IVirtualController controller)
            : base(terminal, controller, new RefusingLicenseValidator())
        {
            var licenseCheck = new LicenseCheckState(this);
            Disconnected = new RacsNetVirtualTerminalDisconnectedState(this, this);
            LicenseCheck = licenseCheck;
            CurrentState = licenseCheck;
        }

        public override IVirtualTerminalEvents Disconnected { get; }
        public override IVirtualTerminalEvents LicenseCheck { get; }

        public class LicenseCheckState : RacsNetVirtualTerminalLicenseCheckState
        {
            /// <summary>
            /// Gets "allowed" if the licence passes, which the refusing validator is expected to
            /// prevent; device events are stored as the very objects received, so tests can check
            /// both order and identity.
            /// </summary>
            public readonly List<object> Events = new List<object>();

            public LicenseCheckState(TestTerminal fsm) : base(fsm, fsm)
            {
            }

            protected override void AllowedByLicense() => Events.Add("allowed");
            public override void OnFactorRead(EpsoCredentialDataInputStatusValue value) => Events.Add(value);
            public override void OnKeyPressed(EpsoKeypadStatusValue value) => Events.Add(value);
            public override void OnInputTriggered(RacsNetInputTriggeredEvent ev) => Events.Add(ev);
        }
    }

    /// <summary>
    /// The controller's start and stop, and a terminal's states and actions on a started
    /// controller.
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// Binds display, buzzer and all three LED roles by description, the LEDs all to the one
        /// Led object. Outputs and the input take their DeviceObject from the rig's database
        /// record, which must therefore exist and hold exactly one OUT3 and one IN1, or Single
        /// throws.
        /// </summary>
        private static TestTerminal Terminal(Rig rig)
        {
            var address = rig[0].Address;
            var objects = rig.Database.GetDevice(address).Objects;
            VirtualTerminalObject Use(string description) => new VirtualTerminalObject { DeviceAddress = address, Description = description };
            // All outputs are on OUT3: (function 7, priority 2, B, mode 2), (7, 1, A, mode 1) and
            // (8, 1, C, mode 2); B is listed before A although its priority is higher.
            VirtualTerminalOutput Output(int code, int priority, string pattern, int mode) => new VirtualTerminalOutput
            {
                FunctionCode = code, Priority = priority, Pattern = pattern, TriggeringMode = mode, DeviceObject = objects.Single(o => o.Name == "OUT3")
            };
            return new TestTerminal(new VirtualTerminal
            {
                Display = Use("Display"), Buzzer = Use("Buzzer"), LedProcessing = Use("Led"), LedSuccess = Use("Led"), LedError = Use("Led"),
                Outputs = { Output(7, 2, "B", 2), Output(7, 1, "A", 1), Output(8, 1, "C", 2) },
                FunctionKeys = { new VirtualTerminalFunctionKey { KeyCode = 2 } },
                Inputs = { new VirtualTerminalInput { DeviceObject = objects.Single(o => o.Name == "IN1") } }
            }, rig.Controller);
        }

        [Fact]
        public void StartConnectsOnlyTheDevicesOfThisController()
        {
            using var rig = new Rig("127.0.3.10");
            // A second device is recorded under virtual controller id 2; the test expects the
            // started controller to leave it out, so the network has no view for its address.
            rig.Database.Add(2, rig.Device("127.0.3.11").ToRecord());

            rig.Start();

            Assert.True(rig.Network.FindDevice("127.0.3.10").IsConnected());
            Assert.Null(rig.Network.FindDevice("127.0.3.11"));
        }

        [Fact]
        public void ConnectionLostAndRestoredReachTheController()
        {
            using var rig = new Rig("127.0.3.20").Start();

            // While the device is offline every send fails; five switch-offs are sent and the test
            // waits for the controller to be told the connection is lost.
            rig[0].Online = false;
            for (var i = 0; i < 5; i++) rig.Controller.SwitchOff("127.0.3.20", "Lock");
            Assert.True(Rig.WaitUntil(() => rig.Controller.Calls.Contains("lost 127.0.3.20")));
            // No command is sent after the device comes back online, so the restored call is
            // expected to come from the library itself.
            rig[0].Online = true;

            Assert.True(Rig.WaitUntil(() => rig.Controller.Calls.Contains("restored 127.0.3.20")));
        }

        [Fact]
        public void StopDisposesTheNetworkAndEndsBothProcessors()
        {
            using var rig = new Rig("127.0.3.30").Start();

            // After Stop, a change on the device's side and a new command must reach nothing: no
            // controller call and no log line for the command. The sleep gives any remaining
            // processing time to show up before the absence is asserted.
            rig.Stop();
            rig[0].Change("IN1", "SV", "1");
            rig.Controller.SwitchOff("127.0.3.30", "Lock");
            Thread.Sleep(500);

            Assert.False(rig.Network.FindDevice("127.0.3.30").IsConnected());
            // rig[0].Transport is the transport of the view that last connected; Stop is expected
            // to dispose it, which in the stub clears the listen slot.
            Assert.Null(rig[0].Transport.ListenSlot);
            Assert.Empty(rig.Controller.Calls);
            Assert.Empty(Rig.Logged("127.0.3.30:4001/Lock"));
        }

        [Fact]
        public void LicenseCheckShowsTheCheckingAndTheErrorScreenWhenRefused()
        {
            using var rig = new Rig("127.0.3.40").Start();
            var terminal = Terminal(rig);

            terminal.OnNetworkReady();

            Rig.AssertWrites(rig[0]["DSP1"],
                "$FCFFFFFF|$BC1E90FF|@1Weryfikacja|$FCFFFFFF|$BC1E90FF|@2licencji|@3W trakcie|@4",
                "$FCFFFFFF|$BC1E90FF|@1Weryfikacja|$FCFFFFFF|$BC1E90FF|@2licencji|$FCFF0000|@3Błąd|@4");
            Assert.Empty(((TestTerminal.LicenseCheckState)terminal.LicenseCheck).Events);
            Assert.Same(terminal.LicenseCheck, terminal.CurrentState);
        }

        [Fact]
        public void ConnectionLossMovesToDisconnectedAndRestoreBackToTheLicenceCheck()
        {
            using var rig = new Rig("127.0.3.50").Start();
            var terminal = Terminal(rig);

            // Loss and restore are raised directly on the state machine; OUT2, the LED object, is
            // expected to get a 0 twice across the two transitions.
            terminal.OnDeviceConnectionLost();
            Assert.Same(terminal.Disconnected, terminal.CurrentState);
            terminal.OnDeviceConnectionRestored();
            Assert.Same(terminal.LicenseCheck, terminal.CurrentState);

            Rig.AssertWrites(rig[0]["OUT2"], "0", "0");
        }

        [Fact]
        public void DeviceEventsReachTheCurrentState()
        {
            // The rig is not started: events are handed straight to the state machine, which
            // passes each one to the current state, the licence check.
            using var rig = new Rig("127.0.3.60");
            var terminal = Terminal(rig);
            var read = new EpsoCredentialDataInputStatusValue("1:2:3");
            var key = new EpsoKeypadStatusValue("5");
            var input = new RacsNetInputTriggeredEvent(null, null, new EpsoInputStatusValue("1"));

            terminal.OnFactorRead(read);
            terminal.OnKeyPressed(key);
            terminal.OnInputTriggered(input);

            // Assert.Equal on the list checks that the three events arrived in the order raised
            // and are the same objects.
            Assert.Equal(new object[] { read, key, input }, ((TestTerminal.LicenseCheckState)terminal.LicenseCheck).Events);
        }

        [Fact]
        public void BuzzerAndLedActionsReachTheTerminalsObjects()
        {
            using var rig = new Rig("127.0.3.70").Start();
            var terminal = Terminal(rig);

            // ShortBuzz(2) gives the same write as Buzz with BuzzTime.SHORT and a count of 2:
            // BUZZ:1:2.
            terminal.ShortBuzz(2);
            terminal.ErrorBuzz();
            terminal.OkBuzz();
            terminal.DenyBuzz();
            terminal.ContinueBuzz();
            // All three LED roles share OUT2, so the six LED writes land there in call order.
            terminal.StartPulseLedProcessing();
            terminal.StopPulseLedProcessing();
            terminal.SwitchOnLedSuccess();
            terminal.SwitchOffLedSuccess();
            terminal.SwitchOnLedError();
            terminal.SwitchOffLedError();

            Rig.AssertWrites(rig[0]["OUT1"], "BUZZ:1:2", "ERROR", "OK", "DENY", "CONTINUE");
            Rig.AssertWrites(rig[0]["OUT2"], "PULSING", "0", "1/00000002", "0", "1/00000002", "0");
        }

        [Fact]
        public void OutputsSwitchOnInPriorityOrderAndOffOnlyInTriggeringModeTwo()
        {
            using var rig = new Rig("127.0.3.80").Start();
            var terminal = Terminal(rig);

            // Both function-7 outputs switch on, A (priority 1) before B (priority 2) even though
            // B is listed first; the function-8 output C is not touched.
            terminal.SwitchOnOutputs(7);
            Rig.AssertWrites(rig[0]["OUT3"], "A/00000001", "B/00000002");
            // Only B has triggering mode 2, so switching off is expected to give a single 0; the
            // wait sees the third write, and the sleep then lets any fourth write show before the
            // exact comparison.
            terminal.SwitchOffOutputs(7);
            Assert.True(Rig.WaitUntil(() => rig[0]["OUT3"].Writes.Count == 3));
            Thread.Sleep(300);

            Assert.Equal(new[] { "A/00000001", "B/00000002", "0" }, rig[0]["OUT3"].Writes);
        }

        [Fact]
        public void FindersGiveTheBoundKeyOrInputOrNull()
        {
            // The rig is not started, so the finders are expected to work from the
            // VirtualTerminal's configuration alone.
            using var rig = new Rig("127.0.3.90");
            var terminal = Terminal(rig);

            // KeyCodes.F2 matches the bound KeyCode 2 and F3 matches nothing; the input is found
            // by Door sensor, the description of its object IN1.
            Assert.Same(terminal.VirtualTerminal.FunctionKeys[0], terminal.FindFunctionByKey(KeyCodes.F2));
            Assert.Null(terminal.FindFunctionByKey(KeyCodes.F3));
            Assert.Same(terminal.VirtualTerminal.Inputs[0], terminal.FindFunctionByInput("Door sensor"));
            Assert.Null(terminal.FindFunctionByInput("Reader"));
        }

        [Fact]
        public void ATerminalWithoutDisplayBuzzerOrLedSkipsThoseActions()
        {
            using var rig = new Rig("127.0.3.100").Start();
            // An empty VirtualTerminal has no display, buzzer or LED object bound, so the three
            // actions are expected to write nothing.
            var terminal = new TestTerminal(new VirtualTerminal(), rig.Controller);

            terminal.DisplayLicenseCheckingScreen();
            terminal.OkBuzz();
            terminal.StartPulseLedProcessing();
            // Commands run in the order sent, so once this write reaches OUT3, any write from the
            // earlier actions would already have landed.
            rig.Controller.SwitchOff("127.0.3.100", "Lock");

            Rig.AssertWrites(rig[0]["OUT3"], "0");
            Assert.All(rig[0].Objects.Where(o => o.Name != "OUT3"), o => Assert.Empty(o.Writes));
        }
    }
}
