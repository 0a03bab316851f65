using System.Text.Json.Serialization;

namespace TouchDial.Sdk;

/// <summary>
/// Each kind selects how the host renders one schema entry.
/// </summary>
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
/// Outline of a window.
/// </summary>
public enum WindowShape
{
    Rectangular,
    Circular,
}
