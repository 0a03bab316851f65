namespace TouchDial.Sdk;

/// <summary>
/// The main plugin interface. Every plugin must implement this.
/// </summary>
public interface IPlugin
{
    /// <summary>
    /// Called once after the plugin DLL is loaded. Receives the plugin context.
    /// </summary>
    void Initialize(PluginContext context);

    /// <summary>Called when the plugin is enabled by the user.</summary>
    void OnEnable();

    /// <summary>Called when the plugin is disabled by the user.</summary>
    void OnDisable();

    /// <summary>Called when the plugin is unloaded (host shutting down).</summary>
    void Terminate();

    /// <summary>
    /// Returns the settings UI content. The return type is determined by the host.
    /// Return null if the plugin has no settings UI.
    /// </summary>
    object? GetSettingsUI();
}
