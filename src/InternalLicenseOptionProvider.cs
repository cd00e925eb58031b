/*
 * Stores a list of enabled option names in internalOptions.txt inside a given folder, one name per
 * line. Reading turns each name back into an activated, non-trial option without expiry. With no
 * folder, Write throws and Read acts as if the file were missing. When the file is missing or
 * cannot be read, Read enables every LicenseOptionName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Maps.Plugins.Interfaces.Services.LicenseService;

namespace Rendario.Applications.Perseus.Licensing
{
    public class InternalLicenseOptionProvider
    {
        private string settingsFile;
        
        public InternalLicenseOptionProvider(string appDataPath = null)
        {
            if (appDataPath != null)
            {
                settingsFile = Path.Combine(appDataPath, "internalOptions.txt");
            }
        }

        /// <summary>
        /// Replaces the whole file; an empty list writes an empty file, and Read then returns an
        /// empty list rather than the all-options fallback.
        /// </summary>
        public void Write(IList<LicenseOptionName> enabledOptions)
        {
            if (settingsFile == null)
            {
                throw new InvalidOperationException("No AppData path provided.");
            }
            var content = new StringBuilder();
            foreach (var option in enabledOptions)
            {
                content.Append(option);
                content.AppendLine();
            }
            File.WriteAllText(settingsFile, content.ToString());
        }

        public IList<LicenseOption> Read()
        {
            List<LicenseOption> options = null;

            if (settingsFile != null &&  File.Exists(settingsFile))
            {
                try
                {
                    var lines = File.ReadAllLines(settingsFile);
                    options = new List<LicenseOption>();
                    foreach (var line in lines)
                    {
                        // Blank lines and names that do not parse are skipped without error.
                        if (!string.IsNullOrEmpty(line) && Enum.TryParse(line, out LicenseOptionName licenseOption))
                        {
                            options.Add(new LicenseOption(licenseOption, true, false, null));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Example: with no folder or no file, every LicenseOptionName value comes back
            // activated.
            if (options == null)
            {
                options = new List<LicenseOption>();
                foreach (var option in Enum.GetValues(typeof(LicenseOptionName)))
                {
                    options.Add(new LicenseOption((LicenseOptionName)option, true, false, null));
                }
            }
            return options;
        }
    }
}
