/*
 * Log severity levels passed to Log.WriteLog, from Info to Trace.
 */
namespace TelvoNex
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error,
        Debug,
        Trace
    }
}
