using System.Collections.Generic;
using System.Drawing;

namespace Dratara.Infrastructure.Communication.DeviceBus.Objects
{
    /// <summary>
    /// The command strings a display understands. Commands are joined by '|' in one write.
    /// </summary>
    public static class DisplayCommands
    {
        public static string CreateSetTextColorCommand(Color color)
        {
            return string.Format("$FC{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        public static string CreateSetBackColorCommand(Color color)
        {
            return string.Format("$BC{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        public static string CreateClearTextCommand()
        {
            return "$CLS";
        }
    }

    public static class DisplayColor
    {
        public static readonly Color RED = Color.Red;
    }

    /// <summary>
    /// A whole screen of lines. ToString gives, line by line in line order, the commands that
    /// Display.SetLineText sends for each line, joined by '|'.
    /// </summary>
    public class DisplayText
    {
        private readonly SortedDictionary<int, string> _lines = new SortedDictionary<int, string>();

        public void SetLine(int lineNumber, string text, bool clearDisplay)
        {
            SetLine(lineNumber, text, Color.Empty, Color.Empty, clearDisplay);
        }

        public void SetLine(int lineNumber, string text, Color textColor, bool clearDisplay)
        {
            SetLine(lineNumber, text, textColor, Color.Empty, clearDisplay);
        }

        /// <summary>
        /// As in Display, Color.Empty as either colour sends no command for it. With
        /// clearDisplay the display is cleared before this line is written.
        /// </summary>
        public void SetLine(int lineNumber, string text, Color textColor, Color backColor, bool clearDisplay)
        {
            var commands = new List<string>();
            if (clearDisplay)
            {
                commands.Add(DisplayCommands.CreateClearTextCommand());
            }
            if (textColor != Color.Empty)
            {
                commands.Add(DisplayCommands.CreateSetTextColorCommand(textColor));
            }
            if (backColor != Color.Empty)
            {
                commands.Add(DisplayCommands.CreateSetBackColorCommand(backColor));
            }
            commands.Add("@" + lineNumber + text);
            _lines[lineNumber] = string.Join("|", commands);
        }

        public override string ToString()
        {
            return string.Join("|", _lines.Values);
        }
    }
}
