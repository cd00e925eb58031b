/*
 * Formats every log call as one line on standard error. Each public overload turns its severity,
 * if any, into the enum name. It then hands that name, with any category and originator, to
 * WriteLine, which puts each field in square brackets before the message. For example, Write("x",
 * LogSeverity.Warning, "Notification") writes "[Warning] [Notification] x".
 */
using System;
using System.Linq;

namespace Maps.Common.Utils.Logging
{
    /// <summary>
    /// Writes each call as one line to standard error: severity, category and originator where
    /// given, then the message.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Gives the same output as Write(string, LogSeverity).
        /// </summary>
        public static void Trace(string message, LogSeverity severity)
        {
            WriteLine(message, severity.ToString());
        }

        public static void Write(Exception exception, LogSeverity severity)
        {
            WriteLine(exception.Message, severity.ToString());
        }

        public static void Write(string message, LogSeverity severity)
        {
            WriteLine(message, severity.ToString());
        }

        /// <summary>
        /// This overload has no severity field, so the line starts with the category.
        /// </summary>
        public static void Write(string message, string category, string originator)
        {
            WriteLine(message, category, originator);
        }

        public static void Write(string message, LogSeverity severity, string category)
        {
            WriteLine(message, severity.ToString(), category);
        }

        public static void Write(string message, LogSeverity severity, string category, string originator)
        {
            WriteLine(message, severity.ToString(), category, originator);
        }

        /// <summary>
        /// The exception's message follows the caller's message after one space. exceptionToHandle
        /// must not be null, because its Message is read.
        /// </summary>
        public static void WriteException(string message, string category, string originator, Exception exceptionToHandle)
        {
            WriteLine($"{message} {exceptionToHandle.Message}", category, originator);
        }

        private static void WriteLine(string message, params string[] fields)
        {
            // Each field is followed by one space, so a call with no fields writes the message
            // bare.
            Console.Error.WriteLine(string.Concat(fields.Select(field => $"[{field}] ")) + message);
        }
    }
}
