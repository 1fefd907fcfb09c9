// Stand-in for BepInEx's configuration: a small working replacement. A ConfigFile reads the values stored
// in its .cfg file, hands them to Bind, clamps them to their ranges and writes every bound entry back.
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

public abstract class AcceptableValueBase
{
    internal abstract object Clamp(object value);

    internal abstract string Describe();
}

/// <summary>
/// No check is made that minValue lies below maxValue, unlike BepInEx, whose range throws an
/// ArgumentException when it does not.
/// </summary>
public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; } = minValue;
    public T MaxValue { get; } = maxValue;

    internal override object Clamp(object value) =>
        MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

    internal override string Describe() => string.Create(CultureInfo.InvariantCulture, $"From {MinValue} to {MaxValue}");
}

public class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
{
    public string Description { get; } = description;
    public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
}

public abstract class ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
{
    public ConfigFile ConfigFile { get; } = file;
    public string Section { get; } = section;
    public string Key { get; } = key;
    public ConfigDescription Description { get; } = description;

    internal abstract object BoxedValue { get; }
}

public sealed class ConfigEntry<T> : ConfigEntryBase where T : notnull
{
    private T _value;

    internal ConfigEntry(ConfigFile file, string section, string key, T value, ConfigDescription description)
        : base(file, section, key, description) => _value = Clamp(value);

    public event EventHandler? SettingChanged;

    /// <summary>Setting clamps to the range; a change is announced and saved.</summary>
    public T Value
    {
        get => _value;
        set
        {
            var clamped = Clamp(value);
            if (Equals(clamped, _value))
                return;
            _value = clamped;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.Save();
        }
    }

    internal override object BoxedValue => _value;

    private T Clamp(T value) => Description.AcceptableValues is { } range ? (T)range.Clamp(value) : value;
}

public class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<(string, string), string> _stored = [];
    private readonly List<ConfigEntryBase> _entries = [];

    /// <summary>Reads the values already in the file at path.</summary>
    public ConfigFile(string configPath)
    {
        _path = configPath;
        var section = "";
        foreach (var line in File.Exists(configPath) ? File.ReadAllLines(configPath) : [])
        {
            var text = line.Trim();
            if (text.StartsWith('[') && text.EndsWith(']'))
                section = text[1..^1];
            else if (!text.StartsWith('#') && text.IndexOf('=') is var equals and > 0)
                _stored[(section, text[..equals].Trim())] = text[(equals + 1)..].Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) where T : notnull =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>The value stored under section and key, else the default; the file is then written.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) where T : notnull
    {
        if (_entries.Find(e => e.Section == section && e.Key == key) is ConfigEntry<T> existing)
            return existing;

        var value = _stored.TryGetValue((section, key), out var text) && TryParse(text, out T parsed) ? parsed : defaultValue;
        var entry = new ConfigEntry<T>(this, section, key, value, configDescription);
        _entries.Add(entry);
        Save();
        return entry;
    }

    /// <summary>Every bound entry under its section header, its description as a comment.</summary>
    public void Save()
    {
        // Only bound entries are written, so a value read from the file under a key that nothing
        // has bound yet is dropped by each Save. No setting-type or default-value lines are
        // written either. BepInEx keeps such orphaned entries in the file and writes both lines.
        var text = new StringBuilder();
        foreach (var group in _entries.GroupBy(e => e.Section))
        {
            text.Append($"[{group.Key}]\n\n");
            foreach (var entry in group)
            {
                text.Append($"## {entry.Description.Description}\n");
                if (entry.Description.AcceptableValues is { } range)
                    text.Append($"# Acceptable value range: {range.Describe()}\n");
                text.Append(string.Create(CultureInfo.InvariantCulture, $"{entry.Key} = {entry.BoxedValue}\n\n"));
            }
        }

        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, text.ToString());
    }

    private static bool TryParse<T>(string text, out T value)
    {
        try
        {
            value = typeof(T).IsEnum
                ? (T)Enum.Parse(typeof(T), text, true)
                : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e) when (e is FormatException or ArgumentException or OverflowException or InvalidCastException)
        {
            value = default!;
            return false;
        }
    }
}
