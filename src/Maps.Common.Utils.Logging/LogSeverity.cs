/*
 * Severity levels that Log writes by their enum names.
 */
namespace Maps.Common.Utils.Logging
{
    public enum LogSeverity
    {
        Error,
        Warning,
        Information,
        Verbose
    }
}
