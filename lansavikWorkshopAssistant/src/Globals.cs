using System;

namespace lansavik.WorkshopAssistant
{
    /// <summary>
    /// Global variables within the application.
    /// </summary>
    internal static class Globals
    {
        /// <summary>
        /// The Guid for the product.
        /// </summary>
        public const string PRODUCT_GUID = "YOUR_PRODUCT_GUID";

        /// <summary>
        /// The public key for the product.
        /// </summary>
        public const string PRODUCT_PUBLIC_KEY = "YOUR_PRODUCT_PUBLIC_KEY";

        /// <summary>
        /// The Syncfusion Studio key.
        /// </summary>
        public const string SYNCFUSION_KEY = "YOUR_SYNCFUSION_LICENSE_KEY";
    }
}
