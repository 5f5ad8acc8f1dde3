// Stand-in for the host SDK: log events.
using SDM.Core.Abstractions;

namespace SDM.Plugin.SDK.Logging;

public static class LogEvent
{
    public static void Info(ILogService? logger, string eventName, params (string, object?)[] fields) =>
        logger?.Write($"INFO {eventName} {string.Join(' ', fields)}");

    public static void Warn(ILogService? logger, string eventName, params (string, object?)[] fields) =>
        logger?.Write($"WARN {eventName} {string.Join(' ', fields)}");
}
