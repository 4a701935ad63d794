/*
 * Reads numeric IDs and a quantity out of a scanned barcode string, where each value is a capital
 * letter followed by digits. The constructor runs one or more static regular expressions for each
 * property, and ParseBarcode returns the first one that matches and parses. The patterns are not
 * anchored, so a tag can sit anywhere in the string, and a property stays null when its letter is
 * absent. For example, "W15Q3" gives ProductionWorkOrderID 15 and Quantity 3, and every other
 * property is null.
 */
using System.Text.RegularExpressions;

namespace lansavik.WorkshopAssistant.Helpers
{
    /// <summary>
    /// Utility class for parsing barcodes needed for the delivery note and loading screens.
    /// </summary>
    class Barcode
    {
        #region Public Properties

        public string OrigBarcode { get; }
        public int? ProductionWorkOrderContractID { get; }
        public int? ProductionWorkOrderID { get; }
        public int? Quantity { get; }
        public int? NestingResultAllocationID { get; }
        public int? CuttingPlanID { get; }
        public int? ProcessID { get; }
        public int? EmployeeID { get; }
        public int? DeliveryNoteID { get; }
        public int? MarkID { get; }
        #endregion

        #region
        public Barcode(string strBarcode)
        {
            OrigBarcode = strBarcode;

            ProductionWorkOrderContractID = ParseBarcode(strBarcode, ms_rProductionWorkOrderContractID);
            Quantity = ParseBarcode(strBarcode, ms_rQuantity);
            // The N form is tried first and wins when both are present. Otherwise "L12-34" yields
            // 34 here, while the CuttingPlanID pattern below takes 12 from the same text.
            NestingResultAllocationID = ParseBarcode(strBarcode, ms_rNestingResultAllocationID1, ms_rNestingResultAllocationID2);
            CuttingPlanID = ParseBarcode(strBarcode, ms_rCuttingPlanID);
            ProductionWorkOrderID = ParseBarcode(strBarcode, ms_rProductionWorkOrderID);
            ProcessID = ParseBarcode(strBarcode, ms_rProcessID);
            EmployeeID = ParseBarcode(strBarcode, ms_rEmployeeID);
            DeliveryNoteID = ParseBarcode(strBarcode, ms_rDeliveryNoteID);
            MarkID = ParseBarcode(strBarcode, ms_rMarkID);
        }

        /// <summary>
        /// Tries the patterns in order and returns the first capture that int.TryParse accepts. A
        /// run of digits too large for int fails the parse, so the next pattern is tried; if none
        /// is left, the result is null.
        /// </summary>
        private static int? ParseBarcode(string strBarcode, params Regex[] arRegex)
        {
            foreach (Regex rRegex in arRegex)
            {
                Match mMatch = rRegex.Match(strBarcode);
                if ((mMatch != null) && (mMatch.Success) && (mMatch.Groups.Count >= 2) && (mMatch.Groups[1].Captures.Count >= 1) && int.TryParse(mMatch.Groups[1].Captures[0].Value, out int intValue))
                {
                    return intValue;
                }
            }
            return null;
        }
        #endregion

        #region Member Variables
        private static Regex ms_rProductionWorkOrderContractID = new Regex("C([0-9]+)");

        private static Regex ms_rQuantity = new Regex("Q([0-9]+)");

        private static Regex ms_rNestingResultAllocationID1 = new Regex("N([0-9]+)"); // For items nested onto a stock sheet

        /// <summary>
        /// Matches the cutting plan form "L&lt;plan&gt;-&lt;allocation&gt;" and captures only the
        /// number after the dash.
        /// </summary>
        private static Regex ms_rNestingResultAllocationID2 = new Regex("L[0-9]+-([0-9]+)");

        private static Regex ms_rCuttingPlanID = new Regex("L([0-9]+)");

        private static Regex ms_rProductionWorkOrderID = new Regex("W([0-9]+)");

        private static Regex ms_rProcessID = new Regex("P([0-9]+)");

        private static Regex ms_rEmployeeID = new Regex("E([0-9]+)");

        private static Regex ms_rDeliveryNoteID = new Regex("T([0-9]+)");

        private static Regex ms_rMarkID = new Regex("M([0-9]+)");
        #endregion
    }
}
