/*
 * Checks that LicenseLogger.Write reaches standard error in Log's bracketed format.
 */
using System;
using System.IO;
using Rendario.Applications.Perseus.Licensing.Logging;
using Xunit;

namespace Rendario.Applications.Perseus.Licensing.Tests
{
    public class LicenseLoggerTests
    {
        [Fact]
        public void WriteReachesTheLogLineWithSeverityCategoryAndOriginator()
        {
            // Standard error is captured in a StringWriter and restored in finally, so a throwing
            // Write cannot leave later output going into the capture.
            var standardError = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                new LicenseLogger().Write("Logger test line", LogSeverity.Warning, Category.Notification, "LicenseLoggerTests");
            }
            finally
            {
                Console.SetError(standardError);
            }

            // Contains is used rather than Equal, because WriteLine ends the captured text with a
            // newline.
            Assert.Contains("[Warning] [Notification] [LicenseLoggerTests] Logger test line", captured.ToString());
        }
    }
}
