// Stands in for ScannerInputDLL, the Windows raw-input library that tells a USB barcode scanner from the
// keyboard. Mono has no raw input, so this one does nothing: scanner keys land in the Stage-Car box,
// HandleScanner and SetupDone are never called, and the scanner setup dialog is closed with its OK button.
using System;

namespace ScannerInputDLL
{
    public interface IScanner
    {
        void HandleScanner(string code);
        void SetupDone();
    }

    public class ScannerInput
    {
        public ScannerInput(IntPtr hwnd, IScanner sink, bool flag)
        {
        }

        public void AddMessageFilter()
        {
        }

        public void SetupScanner()
        {
        }

        public void ResetScanner()
        {
        }
    }
}
