using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dratara.Infrastructure.Utils.Extensions
{
    public static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Cuts a command text ("command|command|...") between whole commands into pieces of at
        /// most maxLength characters, each piece again joined by '|'. A single command longer than
        /// maxLength stays whole in a piece of its own.
        /// </summary>
        public static IEnumerable<string> SplitCommand(this string commandText, int maxLength)
        {
            var pieces = new List<string>();
            string piece = null;
            foreach (var command in commandText.Split('|'))
            {
                if (piece == null)
                {
                    piece = command;
                }
                else if (piece.Length + 1 + command.Length <= maxLength)
                {
                    piece += "|" + command;
                }
                else
                {
                    pieces.Add(piece);
                    piece = command;
                }
            }
            pieces.Add(piece);
            return pieces;
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
