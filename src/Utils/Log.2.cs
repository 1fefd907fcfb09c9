/*
 * Thin wrappers over the plugin's logger. Only Debug is filtered, by the DebugLogging setting, and
 * every method needs Plugin.Mls set first.
 */
namespace BasedSpectate.Utils;

internal static class Log
{
    internal static void Debug(string message)
    {
        if (Config.DebugLogging.Value)
            Plugin.Mls.LogDebug(message);
    }

    internal static void Info(string message) => Plugin.Mls.LogInfo(message);

    internal static void Warn(string message) => Plugin.Mls.LogWarning(message);

    internal static void Error(string message) => Plugin.Mls.LogError(message);

    internal static void Fatal(string message) => Plugin.Mls.LogFatal(message);
}
