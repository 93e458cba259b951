/*
 * Display device-object contract: text is set per line or as a whole DisplayText, with optional
 * text and background colours, and the text can be cleared.
 */
using System.Drawing;
using Dratara.Infrastructure.Communication.DeviceBus.Objects;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IDisplay : IEpsoDeviceObject
    {
        void SetLineText(int lineNumber, string text);
        void SetLineText(int lineNumber, string text, Color textColor);
        void SetLineText(int lineNumber, string text, Color textColor, Color backColor);
        void SetText(DisplayText text);
        void SetTextColor(Color color);
        void SetBackColor(Color color);
        void ClearText();
    }
}
