/*
 * Actions a RACS virtual terminal performs on its own hardware: buzzer signals, the processing,
 * success and error LEDs, outputs grouped by function code, lookups of configured function keys
 * and inputs, and the license-check screens.
 */
using Dratara.Infrastructure.Communication.Epso;
using Dratara.Infrastructure.VirtualController.Core;
using Dratara.Racs.Domain.MainModule.Entities;

namespace Dratara.Infrastructure.VirtualController.RacsNet
{
    public interface IRacsNetVirtualTerminalActions : IVirtualTerminalActions
    {

        void ShortBuzz(int repeatCount = 1);
        void ErrorBuzz();
        void OkBuzz();
        void DenyBuzz();
        void ContinueBuzz();
        
        void StartPulseLedProcessing();
        void StopPulseLedProcessing();
        void SwitchOnLedSuccess();
        void SwitchOffLedSuccess();
        void SwitchOnLedError();
        void SwitchOffLedError();
        
        /// <summary>
        /// The function code selects which configured outputs are switched; several outputs may
        /// share one code.
        /// </summary>
        void SwitchOnOutputs(int functionCode);
        void SwitchOffOutputs(int functionCode);

        VirtualTerminalFunctionKey FindFunctionByKey(KeyCodes functionKeyCode);
        VirtualTerminalInput FindFunctionByInput(string objDescription);
        
        void DisplayLicenseCheckingScreen();
        void DisplayLicenseCheckingErrorScreen();
    }
}
