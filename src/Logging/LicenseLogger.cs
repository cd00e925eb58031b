/*
 * Forwards every ILogger call to the static Log class of the shared logging utilities, translating
 * this assembly's severity and category enums on the way. Each method converts its arguments with
 * MapSeverity and MapCategory and passes everything else unchanged. Both enums must therefore be
 * kept in step with these mappings, or logging with a new member throws instead of writing.
 */
using System;
using Maps.Common.Utils.Logging;
namespace Rendario.Applications.Perseus.Licensing.Logging
{
    public class LicenseLogger : ILogger
    {
        public void Trace(string message, LogSeverity severity)
        {
            Log.Trace(message, MapSeverity(severity));
        }

        public void Write(Exception exception, LogSeverity severity)
        {
            Log.Write(exception, MapSeverity(severity));
        }

        public void Write(string message, LogSeverity severity)
        {
            Log.Write(message, MapSeverity(severity));
        }

        /// <summary>
        /// This overload has no severity, so Log receives only the message, the mapped category and
        /// the originator.
        /// </summary>
        public void Write(string message, Category category, string originator)
        {
            Log.Write(message, MapCategory(category), originator);
        }

        public void Write(string message, LogSeverity severity, Category category)
        {
            Log.Write(message, MapSeverity(severity), MapCategory(category));
        }

        public void Write(string message, LogSeverity severity, Category category, string originator)
        {
            Log.Write(message, MapSeverity(severity), MapCategory(category), originator);
        }

        /// <summary>
        /// The category is converted to a string, but there is no severity to map; the exception
        /// goes to Log alongside the message.
        /// </summary>
        public void WriteException(string message, Category category, string originator, Exception exceptionToHandle)
        {
            Log.WriteException(message, MapCategory(category), originator, exceptionToHandle);
        }

        /// <summary>
        /// Maps each member onto the logging library's member of the same name. A value outside the
        /// four named members, such as (LogSeverity)7 cast from an integer, reaches the default
        /// branch and throws InvalidCastException instead of logging.
        /// </summary>
        private Maps.Common.Utils.Logging.LogSeverity MapSeverity(LogSeverity severity)
        {
            switch (severity)
            {
                case LogSeverity.Error:
                    return Maps.Common.Utils.Logging.LogSeverity.Error;
                case LogSeverity.Warning:
                    return Maps.Common.Utils.Logging.LogSeverity.Warning;
                case LogSeverity.Information:
                    return Maps.Common.Utils.Logging.LogSeverity.Information;
                case LogSeverity.Verbose:
                    return Maps.Common.Utils.Logging.LogSeverity.Verbose;
                default:
                    throw new InvalidCastException(string.Format("Logging does not contain an enum value for {0}",
                        severity.ToString()));
            }
        }

        /// <summary>
        /// Returns a string identical to the member name; for example, Category.Developer2 gives
        /// "Developer2". A Category member added without a case here makes any log call that uses
        /// it throw InvalidCastException from the default branch.
        /// </summary>
        private string MapCategory(Category category)
        {
            switch (category)
            {
                case Category.All:
                    return "All";
                case Category.Communication:
                    return "Communication";
                case Category.Configuration:
                    return "Configuration";
                case Category.Developer1:
                    return "Developer1";
                case Category.Developer2:
                    return "Developer2";
                case Category.Hardware:
                    return "Hardware";
                case Category.InternalError:
                    return "InternalError";
                case Category.MethodInvocation:
                    return "MethodInvocation";
                case Category.Notification:
                    return "Notification";
                case Category.Parameter:
                    return "Parameter";
                case Category.Service:
                    return "Service";
                case Category.Startup:
                    return "Startup";
                case Category.StateChange:
                    return "StateChange";
                case Category.Synchronization:
                    return "Synchronization";
                default:
                    throw new InvalidCastException(string.Format("Logging does not contain an constant string equivalent of {0}",
                        category.ToString()));
            }
        }
    }
}
