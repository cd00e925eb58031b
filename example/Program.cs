/*
 * Builds a LicenseService from the command-line arguments and prints each of its licence
 * properties to the console. After that, it asks for a trial if --trial was given. Flags begin
 * with "--". The first argument that does not is taken as the app-data path. Every property is
 * read straight after construction, with no other call in between. The trial request comes last,
 * after the state has been printed.
 */
using System;
using System.Linq;
using Rendario.Applications.Perseus.Licensing;
using Rendario.Applications.Perseus.Licensing.Logging;

namespace Example
{
    /// <summary>
    /// Starts the licence service as the host does and prints the licence state:
    /// dotnet run --project example -- [--offline-viewer] [--trial] [appDataPath]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // This is an exact match against a whole argument, so "--offline-viewer=1" would not
            // turn the mode on.
            bool offlineViewer = args.Contains("--offline-viewer");
            // For example, args {"--trial", "appdata"} gives "appdata". With no argument outside
            // the flags, FirstOrDefault gives null, and null is passed as the path.
            string appDataPath = args.FirstOrDefault(arg => !arg.StartsWith("--"));

            var licenseService = new LicenseService(new LicenseLogger(), appDataPath, offlineViewer);

            Console.WriteLine($"IsValid: {licenseService.IsValid}");
            Console.WriteLine($"IsRegistered: {licenseService.IsRegistered}");
            Console.WriteLine($"IsTrialLicense: {licenseService.IsTrialLicense}");
            Console.WriteLine($"IsExpired: {licenseService.IsExpired}");
            Console.WriteLine($"ExpiryDate: {licenseService.ExpiryDate}");
            Console.WriteLine($"IsInternal: {licenseService.IsInternal}");
            Console.WriteLine($"CanCreateProjects: {licenseService.CanCreateProjects}");
            // Unlike the lines around it, this is a method call rather than a property.
            Console.WriteLine($"CanStartTrialLicense: {licenseService.CanStartTrialLicense()}");
            Console.WriteLine($"NotValidErrorMessage: {licenseService.NotValidErrorMessage}");
            // An empty list prints the label with nothing after it.
            Console.WriteLine($"CurrentOptionNames: {string.Join(", ", licenseService.CurrentOptionNames)}");
            Console.WriteLine(licenseService.LicenseInfoDescription);

            if (args.Contains("--trial"))
            {
                // The tests expect StartTrialLicense to throw when a trial can't start. Catching
                // here ends the run with a message instead of a crash.
                try
                {
                    licenseService.StartTrialLicense();
                    Console.WriteLine("Trial: started");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Trial: failed: {ex.Message}");
                }
            }
        }
    }
}
