// Stand-in for LethalConfig, the in-game settings menu mod: a small working replacement that keeps the
// items a mod adds, in order, each holding its setting and options.
using System.Reflection;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace LethalConfig
{
    public static class LethalConfigManager
    {
        /// <summary>The menu's items in the order they were added.</summary>
        public static List<BaseConfigItem> Items { get; } = [];

        /// <summary>Assemblies whose settings the menu does not list by itself.</summary>
        public static HashSet<Assembly> AutoGenSkipped { get; } = [];

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SkipAutoGen() => AutoGenSkipped.Add(Assembly.GetCallingAssembly());

        public static void AddConfigItem(BaseConfigItem configItem) => Items.Add(configItem);
    }
}

namespace LethalConfig.ConfigItems
{
    public abstract class BaseConfigItem(ConfigEntryBase entry, BaseOptions options)
    {
        public ConfigEntryBase Entry { get; } = entry;
        public BaseOptions Options { get; } = options;
    }

    public class EnumDropDownConfigItem<T>(ConfigEntry<T> configEntry, EnumDropDownOptions options)
        : BaseConfigItem(configEntry, options) where T : Enum;

    public class BoolCheckBoxConfigItem(ConfigEntry<bool> configEntry, BoolCheckBoxOptions options)
        : BaseConfigItem(configEntry, options);

    public class FloatSliderConfigItem(ConfigEntry<float> configEntry, FloatSliderOptions options)
        : BaseConfigItem(configEntry, options);
}

namespace LethalConfig.ConfigItems.Options
{
    public abstract class BaseOptions
    {
        public bool RequiresRestart { get; set; }
    }

    public class EnumDropDownOptions : BaseOptions;

    public class BoolCheckBoxOptions : BaseOptions;

    public class FloatSliderOptions : BaseOptions
    {
        public float Min { get; set; }
        public float Max { get; set; }
    }
}
