// Stand-in for MqEventLog of MqUtilsNET, the maker's utility library, which is not to be had here.
// Each entry goes out through System.Diagnostics.Trace with its level.
using System;
using System.Diagnostics;

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        /// <summary>The detail levels the library logs at.</summary>
        public enum EventLogLevel
        {
            Max = 0,
            Verbose = 5,
            Debug3 = 6,
            Debug5 = 7,
            DebugExecutionTrace = 8
        }

        public const int EL_OVERVIEW = 1;
        public const int EL_SUBDETAIL = 3;

        public static void LogError(Exception ex, EventLogLevel level = EventLogLevel.Max)
        {
            Write("Error", level, ex.ToString());
        }

        public static void LogError(string message)
        {
            Write("Error", EventLogLevel.Max, message);
        }

        public static void LogWarning(Exception ex)
        {
            Write("Warning", EventLogLevel.Max, ex.ToString());
        }

        public static void LogWarning(string message, EventLogLevel level = EventLogLevel.Max)
        {
            Write("Warning", level, message);
        }

        public static void LogInformation(string message, EventLogLevel level = (EventLogLevel)EL_OVERVIEW, string method = "", string file = "")
        {
            Write("Information", level, string.IsNullOrEmpty(method) ? message : method + ": " + message);
        }

        private static void Write(string kind, EventLogLevel level, string message)
        {
            Trace.WriteLine(message, kind + "(" + (int)level + ")");
        }
    }
}
