using System;

namespace lansavik.WorkshopAssistant.Interfaces
{
    /// <summary>
    /// Delegate for handling a barcode being scanned.
    /// </summary>
    /// <param name="strBarcode">The barcode that was scanned in.</param>
    public delegate void BarcodeScannedDelegate(string strBarcode);

    /// <summary>
    /// An interface for a hardware barcode scanner.
    /// </summary>
    public interface IHardwareScanner
    {
        /// <summary>
        /// Check to see if any scanner is present.
        /// </summary>
        /// <returns>True if a scaner is present.</returns>
        bool ScannerPresent();

        /// <summary>
        /// Open the scanner for use, cleaning out all prior interactions.
        /// </summary>
        void OpenScanner();

        /// <summary>
        /// Close the scanner.
        /// </summary>
        void CloseScanner();

        /// <summary>
        /// Event which gets triggered when a barcode is scanned.
        /// </summary>
        event BarcodeScannedDelegate BarcodeScanned;

    }
}
