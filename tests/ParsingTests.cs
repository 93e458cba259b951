/*
 * Pins down the small parsing and formatting rules beneath the RacsNet objects: object state
 * codes, class codes and their kinds, object function words, command splitting, display text and
 * status values. Each test builds values directly and checks one rule, with no network or device
 * involved.
 */
using System;
using System.Drawing;
using System.Linq;
using Dratara.Domain.Common;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.Communication.Epso3Net.Views;
using Dratara.Infrastructure.Utils.Extensions;
using Dratara.Infrastructure.VirtualController.RacsNet;
using Xunit;

namespace RacsNet.Tests
{
    /// <summary>
    /// The parsing rules that the device objects, commands and events rest on.
    /// </summary>
    public class ParsingTests
    {
        [Theory]
        [InlineData(null, ObjectState.OK)]
        [InlineData("NO:12", ObjectState.NO)]
        [InlineData("OF", ObjectState.Offline)]
        [InlineData("FA:3:x", ObjectState.Failure)]
        [InlineData("RE", ObjectState.Read)]
        [InlineData("XX:NO", ObjectState.OK)]
        public void ObjectStateIsReadFromThePartBeforeTheFirstColon(string statVal, ObjectState expected)
        {
            // Only the status text varies between cases. The state comes from the text before its
            // first colon, so "FA:3:x" is Failure, while "XX:NO" and null both fall back to OK.
            var info = new DeviceObjectInfo(DeviceObjectKind.Input, "30", 5, "IN1", "Door", null, new EpsoObjectFunction("00000000"), statVal);

            Assert.Equal(expected, info.State);
        }

        [Fact]
        public void EveryClassCodeHasItsKindAndAnUnknownCodeThrows()
        {
            // Maps each ObjectClassCode in declaration order, so the expected kinds follow the
            // order of the enum.
            var kinds = Enum.GetValues(typeof(ObjectClassCode)).Cast<ObjectClassCode>().Select(DeviceObjectKindParser.ObjectKindFromEpsoClass);

            Assert.Equal(new[] { DeviceObjectKind.Admin, DeviceObjectKind.System, DeviceObjectKind.Input, DeviceObjectKind.Output,
                DeviceObjectKind.Display, DeviceObjectKind.Cdi, DeviceObjectKind.Keypad }, kinds);
            Assert.Throws<ArgumentOutOfRangeException>(() => DeviceObjectKindParser.ObjectKindFromEpsoClass((ObjectClassCode)99));
            // The class comes from the letters of the name, so KPD12 is a keypad whatever its
            // number, while unknown letters throw.
            Assert.Equal(ObjectClassCode.CLS_KEYPAD, ObjectClass.Parse("KPD12").Code);
            Assert.Throws<ArgumentException>(() => ObjectClass.Parse("XYZ1"));
        }

        [Fact]
        public void ObjectFunctionKeepsItsHexTextAndTellsBuzzerFromLed()
        {
            var buzzer = new EpsoObjectFunction("0001000A");
            var led = new EpsoObjectFunction("00020001");
            var high = new EpsoObjectFunction("FFFF0001");

            Assert.Equal(0x0001000A, buzzer.FunctionAndLocation);
            Assert.Equal("0001000A", buzzer.ToString());
            // ToString returns the original eight hex digits even when the top bit is set.
            Assert.Equal("FFFF0001", high.ToString());
            // The upper half selects the kind: 0001 is a buzzer, 0002 a LED and 0000 neither.
            Assert.True(buzzer.IsBuzzer());
            Assert.False(buzzer.IsLed());
            Assert.True(led.IsLed());
            Assert.False(led.IsBuzzer());
            Assert.False(new EpsoObjectFunction("00000001").IsBuzzer());
        }

        [Fact]
        public void SplitCommandCutsOnlyBetweenWholeCommands()
        {
            // Whole commands are joined while they fit the limit: "ab|cd" is five characters, and
            // adding "|ef" would make eight.
            Assert.Equal(new[] { "ab|cd", "ef" }, "ab|cd|ef".SplitCommand(5));
            Assert.Equal(new[] { "ab|cd|ef" }, "ab|cd|ef".SplitCommand(8));
            // A command longer than the limit is never cut; it forms a piece on its own.
            Assert.Equal(new[] { "a", "longcommand", "b" }, "a|longcommand|b".SplitCommand(4));
        }

        [Fact]
        public void DisplayTextGivesTheLineCommandsInLineOrder()
        {
            var text = new DisplayText();
            text.SetLine(3, "Error", DisplayColor.RED, false);
            text.SetLine(1, "Licence", Color.White, Color.DodgerBlue, false);
            text.SetLine(2, "", false);
            text.SetLine(4, "New", Color.Empty, Color.Empty, true);

            Assert.Equal("$FCFFFFFF|$BC1E90FF|@1Licence|@2|$FCFF0000|@3Error|$CLS|@4New", text.ToString());
        }

        [Fact]
        public void InputValuesAreEqualByValueAndReaderValuesSplitInThree()
        {
            var credential = new EpsoCredentialDataInputStatusValue("1:2:AB:CD");

            Assert.Equal(new EpsoInputStatusValue("1"), new EpsoInputStatusValue("1"));
            Assert.NotEqual(new EpsoInputStatusValue("1"), new EpsoInputStatusValue("0"));
            // Only the first two colons split the text, so the rest, colons included, becomes the
            // status value.
            Assert.Equal(new[] { "1", "2", "AB:CD" }, new[] { credential.Type, credential.Class, credential.StatusValue });
        }
    }
}
