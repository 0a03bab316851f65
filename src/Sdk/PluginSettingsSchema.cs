/*
 * Describes the entries of a plugin's settings schema: a field's kind, key, label, its value held
 * as text, an optional list of options and a numeric range.
 */
using System.Text.Json.Serialization;

namespace TouchDial.Sdk;

public enum PluginSettingType
{
    Label,
    Toggle,
    Text,
    Number,
    Slider,
    Dropdown,
    Button,
}

/// <summary>
/// One entry of a plugin's settings schema.
/// </summary>
public sealed class PluginSettingField
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    /// <summary>
    /// Written to JSON as the member name, such as "Slider", not its number, so reordering the enum
    /// leaves saved schemas readable.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<PluginSettingType>))]
    public PluginSettingType Type { get; set; }
    public string Value { get; set; } = "";
    public List<string>? Options { get; set; }
    public double Min { get; set; }
    public double Max { get; set; }
}

public enum WindowShape
{
    Rectangular,
    Circular,
}
