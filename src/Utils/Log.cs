/*
 * Provides thin wrappers over the plugin's log source. Only Debug is gated, by the DebugLogging
 * setting read on every call. All of them need Plugin.Mls, which Awake sets.
 */
using BepInEx.Logging;

namespace BasedSpectate.Utils;

internal static class Log
{
    internal static void Debug(string message)
    {
        if (Config.DebugLogging.Value)
            Plugin.Mls.Log(LogLevel.Debug, message);
    }

    internal static void Info(string message) =>
        Plugin.Mls.Log(LogLevel.Info, message);

    internal static void Warn(string message) =>
        Plugin.Mls.Log(LogLevel.Warning, message);

    internal static void Error(string message) =>
        Plugin.Mls.Log(LogLevel.Error, message);

    internal static void Fatal(string message) =>
        Plugin.Mls.Log(LogLevel.Fatal, message);
}
