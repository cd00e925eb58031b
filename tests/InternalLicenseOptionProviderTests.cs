/*
 * Tests the option store of InternalLicenseOptionProvider. With an app-data path, Write stores
 * options in internalOptions.txt and Read returns them in order. Without a path, Read reports
 * every option as activated and Write is refused.
 */
using System;
using System.IO;
using System.Linq;
using Maps.Plugins.Interfaces.Services.LicenseService;
using Xunit;

namespace Rendario.Applications.Perseus.Licensing.Tests
{
    public class InternalLicenseOptionProviderTests
    {
        [Fact]
        public void ReadGivesBackWhatWriteStoredSkippingBlankAndUnknownLines()
        {
            // A new directory named by a Guid keeps the file of each run apart from the others.
            string appDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var provider = new InternalLicenseOptionProvider(appDataPath);

            provider.Write(new[] { LicenseOptionName.Stitching, LicenseOptionName.SAR });
            var written = provider.Read();
            // Appends a blank line and a name that no LicenseOptionName member has. The next Read
            // must skip both and keep the two stored options in order.
            File.AppendAllText(Path.Combine(appDataPath, "internalOptions.txt"), "\nNoSuchOption\n");
            var withBlankAndUnknown = provider.Read();

            var expected = new[] { LicenseOptionName.Stitching, LicenseOptionName.SAR };
            Assert.Equal(expected, written.Select(option => option.LicenseName));
            Assert.All(written, option => Assert.True(option.IsActivated));
            Assert.Equal(expected, withBlankAndUnknown.Select(option => option.LicenseName));
            Directory.Delete(appDataPath, true);
        }

        [Fact]
        public void WithoutPathReadGivesEveryOptionAndWriteThrows()
        {
            var provider = new InternalLicenseOptionProvider();

            // Every one of the enum's 20 members must come back activated.
            Assert.Equal(Enum.GetValues(typeof(LicenseOptionName)).Length, provider.Read().Count(option => option.IsActivated));
            // With no path to write to, Write is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => provider.Write(new[] { LicenseOptionName.Maps }));
        }
    }
}
