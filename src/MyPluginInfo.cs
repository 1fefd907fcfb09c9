/*
 * Plugin identity constants; PLUGIN_NAME also labels the freecam light objects.
 */
namespace BasedSpectate;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "BasedSpectateMode";
    public const string PLUGIN_NAME = "BasedSpectateMode";
    public const string PLUGIN_VERSION = "1.0.0";
}
