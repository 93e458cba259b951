/*
 * Checks that the controller's display, buzzer, LED and output commands, run against one simulated
 * device per test, end as the expected SV strings on the expected device object. The expected
 * strings show how each argument is encoded: colours as RGB hex, a buzz time as a number, and a
 * priority as an eight-digit suffix. The last two tests check that an unknown device or object is
 * only logged and that later commands still run.
 */
using System.Drawing;
using System.Linq;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Stubs;
using Xunit;

namespace RacsNet.Tests
{
    /// <summary>
    /// The controller's commands, queued and run on a started controller, end as SV writes on the
    /// device's objects in the order sent.
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void DisplayCommands()
        {
            using var rig = new Rig("127.0.1.10").Start();
            const string a = "127.0.1.10";
            // Two 60-character display lines and a short third line; the expected writes below
            // show them sent as two SV values, the first two lines joined by | and the third on
            // its own.
            var text = new DisplayText();
            text.SetLine(1, new string('x', 60), false);
            text.SetLine(2, new string('y', 60), false);
            text.SetLine(3, "end", false);

            // A colour goes out as its RGB hex after the prefix: Color.Red gives $FCFF0000 for
            // text and Color.Blue gives $BC0000FF for background.
            rig.Controller.SetDisplayTextColor(a, "Display", Color.Red);
            rig.Controller.SetDisplayBackgroundColor(a, "Display", Color.Blue);
            rig.Controller.SetDisplayLineText(a, "Display", 1, "Hello");
            // System.Drawing's Yellow is FFFF00 and Green is 008000, hence $FCFFFF00|$BC008000.
            rig.Controller.SetDisplayLineText(a, "Display", 2, "World", Color.Yellow, Color.Green);
            rig.Controller.SetDisplayLineText(a, "Display", 3, "Dark", Color.White, Color.Black);
            rig.Controller.SetDisplayText(a, "Display", text);
            rig.Controller.ClearDisplayText(a, "Display");

            // The writes are expected on DSP1, the object reached by the description Display, in
            // call order; ClearDisplayText is the trailing $CLS.
            Rig.AssertWrites(rig[0]["DSP1"], "$FCFF0000", "$BC0000FF", "$FCFFFFFF|$BC000000|@1Hello", "$FCFFFF00|$BC008000|@2World", "$FCFFFFFF|$BC000000|@3Dark",
                "@1" + new string('x', 60) + "|@2" + new string('y', 60), "@3end", "$CLS");
        }

        [Fact]
        public void BuzzerCommands()
        {
            using var rig = new Rig("127.0.1.20").Start();

            // BuzzTime.SHORT appears as 1 with the count after it, so SHORT with 3 gives BUZZ:1:3;
            // with no time or count the expected write is BUZZ:2:1.
            rig.Controller.Buzz("127.0.1.20", "Buzzer", BuzzTime.SHORT, 3);
            rig.Controller.Buzz("127.0.1.20", "Buzzer");
            rig.Controller.Ok("127.0.1.20", "Buzzer");
            rig.Controller.Error("127.0.1.20", "Buzzer");
            rig.Controller.Deny("127.0.1.20", "Buzzer");
            rig.Controller.Continue("127.0.1.20", "Buzzer");

            // Ok, Error, Deny and Continue each send a single keyword to OUT1, the object reached
            // by the description Buzzer.
            Rig.AssertWrites(rig[0]["OUT1"], "BUZZ:1:3", "BUZZ:2:1", "OK", "ERROR", "DENY", "CONTINUE");
        }

        [Fact]
        public void LedCommands()
        {
            using var rig = new Rig("127.0.1.30").Start();

            // StopPulse and SwitchOffLed both write 0; SwitchOnLed writes 1 with the suffix
            // /00000002.
            rig.Controller.StartPulse("127.0.1.30", "Led");
            rig.Controller.StopPulse("127.0.1.30", "Led");
            rig.Controller.SwitchOnLed("127.0.1.30", "Led");
            rig.Controller.SwitchOffLed("127.0.1.30", "Led");
            // Lock is an object on this device (OUT3, see OutputCommands), yet pulsing it is
            // expected to be logged as an LED that is not found and to write nothing, so LED
            // commands match only objects taken to be LEDs.
            rig.Controller.StartPulse("127.0.1.30", "Lock");

            Rig.AssertWrites(rig[0]["OUT2"], "PULSING", "0", "1/00000002", "0");
            // The log is polled with WaitUntil because commands run from a queue, so the message
            // can appear after StartPulse returns.
            Assert.True(Rig.WaitUntil(() => Rig.Logged("Object not found: LED Lock. DeviceAddress: 127.0.1.30").Any()));
            Assert.Empty(rig[0]["OUT3"].Writes);
        }

        [Fact]
        public void OutputCommands()
        {
            using var rig = new Rig("127.0.1.40").Start();

            // The pattern comes first and the priority follows the slash: Normal shows as
            // 00000002, while the plain SwitchOn gives 1/00000001.
            rig.Controller.SwitchOn("127.0.1.40", "Lock", "5:5", OutputPriority.Normal);
            rig.Controller.SwitchOn("127.0.1.40", "Lock");
            rig.Controller.SwitchOff("127.0.1.40", "Lock");

            Rig.AssertWrites(rig[0]["OUT3"], "5:5/00000002", "1/00000001", "0");
        }

        [Fact]
        public void GetInputValueReadsTheDeviceAndGivesEmptyForAnUnknownDevice()
        {
            using var rig = new Rig("127.0.1.50").Start();
            // The value is set on the device's side, then read back through the controller from
            // IN1, the object described as Door sensor.
            rig[0].Change("IN1", "SV", "1");

            Assert.Equal("1", rig.Controller.GetInputValue("127.0.1.50", "Door sensor").PresentValue);
            Assert.Equal(string.Empty, rig.Controller.GetInputValue("127.0.1.59", "Door sensor").PresentValue);
            Assert.NotEmpty(Rig.Logged("Device is disconneced. DeviceAddress: 127.0.1.59."));
        }

        [Fact]
        public void AnUnknownDeviceOrObjectIsLoggedAndTheNextCommandStillRuns()
        {
            using var rig = new Rig("127.0.1.60").Start();

            // The first command targets an address with no device and the second an object
            // description the device lacks; both are only logged, and the third must still reach
            // OUT3.
            rig.Controller.SwitchOff("127.0.1.69", "Lock");
            rig.Controller.Ok("127.0.1.60", "No such buzzer");
            rig.Controller.SwitchOff("127.0.1.60", "Lock");

            Rig.AssertWrites(rig[0]["OUT3"], "0");
            Assert.NotEmpty(Rig.Logged("Output switch off. Device is disconneced. DeviceAddress: 127.0.1.69."));
            Assert.NotEmpty(Rig.Logged("Buzz (ok). Object not found: Buzzer No such buzzer. DeviceAddress: 127.0.1.60."));
            // Exactly one write across all objects: the third command's 0 on OUT3, and none
            // anywhere else.
            Assert.All(rig[0].Objects, o => Assert.True(o.Writes.Count == (o.Name == "OUT3" ? 1 : 0)));
        }
    }
}
