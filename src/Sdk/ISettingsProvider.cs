namespace TouchDial.Sdk;

/// <summary>
/// Optional interface for plugins that want schema-driven settings UI.
/// </summary>
public interface ISettingsProvider
{
    /// <summary>Returns the settings schema for this plugin.</summary>
    PluginSettingsSchema GetSettingsSchema();

    /// <summary>Called when a setting value changes in the host UI.</summary>
    void OnSettingChanged(string key, string value);
}
