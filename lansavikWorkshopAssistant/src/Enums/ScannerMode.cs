using System;

namespace lansavik.WorkshopAssistant.Enums
{
    /// <summary>
    /// Enum for the barcode scanner mode.
    /// </summary>
    public enum ScannerMode
    {
        /// <summary>
        /// Use the camera as the scanner.
        /// </summary>
        Camera,

        /// <summary>
        /// Use the hardware barcode scanner.
        /// </summary>
        Wedge
    }
}
