using System.Globalization;

namespace Dratara.Infrastructure.Communication.Epso
{
    /// <summary>
    /// An object's function as the device stores it: 8 hex digits, the function in the upper
    /// four and the location in the lower four.
    /// </summary>
    public class EpsoObjectFunction
    {
        private const int BUZZER_FUNCTION = 0x0001;
        private const int LED_FUNCTION = 0x0002;

        private readonly int _functionAndLocation;

        public EpsoObjectFunction(string functionAndLocation)
        {
            _functionAndLocation = int.Parse(functionAndLocation, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public int FunctionAndLocation
        {
            get { return _functionAndLocation; }
        }

        private int Function
        {
            get { return (_functionAndLocation >> 16) & 0xFFFF; }
        }

        public bool IsBuzzer()
        {
            return Function == BUZZER_FUNCTION;
        }

        public bool IsLed()
        {
            return Function == LED_FUNCTION;
        }

        public override string ToString()
        {
            return _functionAndLocation.ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
