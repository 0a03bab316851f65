/*
 * Defines the string identifiers that name each kind of message passed over the plugin IPC
 * channel, set out in two groups separated by a blank line.
 */
namespace TouchDial.Sdk.Ipc;

public static class HostMessageType
{
    /// <summary>
    /// Because these are const, each value is copied into every assembly that uses it, so changing
    /// one means rebuilding both host and plugin builds, or the two sides stop matching.
    /// </summary>
    public const string Hello = "hello";
    public const string BoundsResult = "boundsResult";
    public const string DialBounds = "dialBounds";
    public const string SetLanguage = "setLanguage";
    public const string SetRingColor = "setRingColor";
    public const string EmbedSettings = "embedSettings";
    public const string SettingChanged = "settingChanged";
    public const string UnembedSettings = "unembedSettings";
    public const string ShowSettings = "showSettings";

    public const string DiscoverResult = "discoverResult";
    public const string InvokeResult = "invokeResult";
    public const string Log = "log";
    public const string LogError = "logError";
    public const string GetBounds = "getBounds";
    public const string Discover = "discover";
    public const string Invoke = "invoke";
    public const string Enable = "enable";
    public const string Disable = "disable";
    public const string UninstallPlugin = "uninstallPlugin";
    public const string Shutdown = "shutdown";
}
