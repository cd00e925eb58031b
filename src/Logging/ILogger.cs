/*
 * Declares the severity levels, message categories and logging calls that the licensing code uses,
 * so providers and LicenseService depend on ILogger rather than on a concrete logger.
 * LicenseLogger maps each of them onto the shared Log.
 */
using System;

namespace Rendario.Applications.Perseus.Licensing.Logging
{
    /// <summary>
    /// Categories tag messages by subject. LicenseLogger turns each member into a string of the
    /// same name and throws for any value without a case.
    /// </summary>
    public enum Category
    {
        All,
        Communication,
        Configuration,
        Developer1,
        Developer2,
        Hardware,
        InternalError,
        MethodInvocation,
        Notification,
        Parameter,
        Service,
        Startup,
        StateChange,
        Synchronization
    }

    /// <summary>
    /// <para>Enum LogSeverity denotes the criteria used to allow logging.</para>
    /// </summary>
    public enum LogSeverity
    {
        Error,

        Warning,

        Information,

        Verbose
    }

    /// <summary>
    /// <para>Interface ILogger exposes methods that enable logging messages.</para>
    /// </summary>
    public interface ILogger
    {
        void Trace(string message, LogSeverity severity);

        void Write(string message, LogSeverity severity);

        void Write(Exception exception, LogSeverity severity);

        void Write(string message, LogSeverity severity, Category category);

        void Write(string message, Category category, string originator);

        void Write(string message, LogSeverity severity, Category category, string originator);

        void WriteException(string message, Category category, string originator, Exception exceptionToHandle);
    }
}
