/*
 * Walks an exception tree depth first, passing each exception and its nesting depth to
 * WriteExceptionInfo. An AggregateException is expanded through all of its InnerExceptions; any
 * other exception follows its single InnerException.
 */
using System;

namespace lansavik.WorkshopAssistant.Helpers
{
    /// <summary>
    /// Utility functions used for testing during development.
    /// </summary>
    public static class Debugging
    {
        public static void EmitException(Exception e)
        {
            WriteExceptionReport(0, e);
        }

        /// <summary>
        /// Each exception's info is written at indent + 2, and its children recurse at indent + 4.
        /// A top-level exception is written at 2, its inner exception at 6, and that one's inner
        /// exception at 10.
        /// </summary>
        private static void WriteExceptionReport(int intIndent, Exception e)
        {
            WriteExceptionInfo(intIndent + 2, e);

            if (e is AggregateException aeOuter)
            {
                for (int intForLoop = 0; intForLoop < aeOuter.InnerExceptions.Count; intForLoop++)
                {
                    WriteExceptionReport(intIndent + 4, aeOuter.InnerExceptions[intForLoop]);
                }
            }
            else if (e.InnerException != null)
            {
                WriteExceptionReport(intIndent + 4, e.InnerException);
            }
        }

        private static void WriteExceptionInfo(int intIndent, Exception e)
        {

        }
    }
}
