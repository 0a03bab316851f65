/*
 * Gives plugins their view of the host: registered actions, logging, file access confined to the
 * plugin's folder, and state the host pushes in. PluginContext is built from the plugin's
 * installation path and creates its PluginSandbox from that same path, so sandbox checks and the
 * log file share one root. The host fills the delegate properties and subscribes to the events.
 * Plugins call RegisterAction, RegisterWindow and the setters, which raise those events only when
 * a value actually changes. HostWindows marks and recognises the host's overlay windows through a
 * Win32 window property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace TouchDial.Sdk;

public class Class1
{
    public Class1()
    {
    }
}

public class PluginActionDefinition
{
    public string Id { get; }
    public string Name { get; }
    public Action Handler { get; }
    /// <summary>
    /// Settable after construction and empty until assigned, unlike the read-only Id, Name and
    /// Handler.
    /// </summary>
    public string OwnerPluginId { get; set; } = "";

    public PluginActionDefinition(string id, string name, Action handler)
    {
        Id = id;
        Name = name;
        Handler = handler;
    }
}

public class PluginContext
{
    public string InstallationPath { get; }
    public string LogFilePath { get; }

    public IReadOnlyList<PluginActionDefinition> RegisteredActions => _registeredActions;
    /// <summary>
    /// Actions are appended in call order with no duplicate check, so registering the same id twice
    /// yields two entries.
    /// </summary>
    private readonly List<PluginActionDefinition> _registeredActions = new();
    private string _currentLanguage = "English";

    public PluginContext(string installationPath)
    {
        InstallationPath = installationPath;
        // Log and LogError both append to this single file in the installation folder.
        LogFilePath = Path.Combine(installationPath, "plugin.log");
        Sandbox = new PluginSandbox(installationPath);
    }

    public PluginSandbox Sandbox { get; }

    public string GetSharedPath(string subfolder)
    {
        if (string.IsNullOrWhiteSpace(subfolder))
            throw new ArgumentException("Subfolder name cannot be empty.", nameof(subfolder));

        // Separators, drive colons and dots are all rejected, so only a single plain folder name
        // such as "Cache" is accepted. "..\x" or "a.b" both throw.
        var invalidChars = new[] { '/', '\\', ':', '.', '*', '?', '"', '<', '>', '|' };
        if (subfolder.IndexOfAny(invalidChars) >= 0)
            throw new ArgumentException("Subfolder name contains invalid characters.", nameof(subfolder));

        string tdialRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TouchDial");
        string path = Path.Combine(tdialRoot, subfolder);
        string full = Path.GetFullPath(path);
        if (!full.StartsWith(tdialRoot, StringComparison.OrdinalIgnoreCase))
            throw new UnauthorizedAccessException($"Shared path violation: '{subfolder}' resolves outside Documents\\TouchDial\\.");

        // The folder is created on first request. "Cache" yields Documents\TouchDial\Cache.
        if (!Directory.Exists(full))
            Directory.CreateDirectory(full);

        return full;
    }

    public void Log(string message)
    {
        try
        {
            string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [INFO] {message}{Environment.NewLine}";
            File.AppendAllText(LogFilePath, line);
        }
        catch (Exception) { }
    }

    public void LogError(string message, Exception? ex = null)
    {
        try
        {
            string exStr = ex != null ? $"\nException: {ex}" : "";
            string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [ERROR] {message}{exStr}{Environment.NewLine}";
            File.AppendAllText(LogFilePath, line);
        }
        catch (Exception) { }
    }

    public void RegisterAction(string id, string name, Action handler)
    {
        _registeredActions.Add(new PluginActionDefinition(id, name, handler));
    }

    /// <summary>
    /// Null until the host assigns it, so plugins must check before calling.
    /// </summary>
    public Func<(int Left, int Top, int Right, int Bottom)>? GetMainWindowBounds { get; set; }
    public Func<nint>? GetMainWindowHandle { get; set; }

    public void RegisterWindow(object window)
    {
        RegisterWindow(window, WindowShape.Rectangular);
    }

    public void RegisterWindow(object window, WindowShape shape)
    {
        // If the host has not set OnWindowRegistered, registering a window does nothing.
        OnWindowRegistered?.Invoke(window, shape);
    }

    public Action<object, WindowShape>? OnWindowRegistered { get; set; }

    /// <summary>
    /// The ring color starts at 0,0,0 until first set.
    /// </summary>
    private byte _outerRingR, _outerRingG, _outerRingB;
    public byte OuterRingR => _outerRingR;
    public byte OuterRingG => _outerRingG;
    public byte OuterRingB => _outerRingB;

    public void SetOuterRingColor(byte r, byte g, byte b)
    {
        // Setting the current color again raises no event, so handlers run only on real changes.
        if (_outerRingR == r && _outerRingG == g && _outerRingB == b) return;
        _outerRingR = r; _outerRingG = g; _outerRingB = b;
        OuterRingColorChanged?.Invoke(r, g, b);
    }
    public event Action<byte, byte, byte>? OuterRingColorChanged;

    public string CurrentLanguage
    {
        get => _currentLanguage;
        set
        {
            // Null reads as English, so setting it while the language is English is no change.
            if (_currentLanguage != (value ?? "English"))
            {
                _currentLanguage = value ?? "English";
                LanguageChanged?.Invoke(_currentLanguage);
            }
        }
    }

    public event Action<string>? LanguageChanged;
}

/// <summary>
/// Tags and recognises the host's own overlay windows by a window property.
/// </summary>
public static class HostWindows
{
    /// <summary>
    /// GetPropW returns zero for a window without this property, which is what IsOverlayWindow
    /// tests.
    /// </summary>
    private const string OverlayPropName = "TouchDial_AARing";

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetPropW(nint hwnd, string lpString);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetPropW(nint hwnd, string lpString, nint hData);

    /// <summary>True when the window was tagged as a TouchDial overlay via <see cref="TagAsOverlay"/>.</summary>
    public static bool IsOverlayWindow(nint hwnd) => hwnd != nint.Zero && GetPropW(hwnd, OverlayPropName) != nint.Zero;

    /// <summary>Tags a window as a TouchDial-owned overlay.</summary>
    public static void TagAsOverlay(nint hwnd)
    {
        // The stored value is just the nonzero marker 1; only its presence is read back.
        if (hwnd != nint.Zero) SetPropW(hwnd, OverlayPropName, 1);
    }
}

public sealed class PluginSandbox
{
    private readonly string _sandboxRoot;

    internal PluginSandbox(string pluginInstallationPath)
    {
        // The root is normalised once, so later prefix checks compare full paths.
        _sandboxRoot = Path.GetFullPath(pluginInstallationPath);
    }

    public string Root => _sandboxRoot;

    public string ValidatePath(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
            throw new ArgumentException("Path cannot be empty.", nameof(relativePath));

        // GetFullPath collapses "..". A rooted argument replaces the root in Path.Combine, so
        // "C:\other" resolves outside and throws.
        string full = Path.GetFullPath(Path.Combine(_sandboxRoot, relativePath));
        // Comparing with a trailing separator stops a sibling such as "C:\p\ab2" from passing as
        // inside "C:\p\ab". The root itself is allowed by the equality test.
        string rootWithSeparator = _sandboxRoot.EndsWith(Path.DirectorySeparatorChar) ? _sandboxRoot : _sandboxRoot + Path.DirectorySeparatorChar;
        if (!full.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase) && !string.Equals(full, _sandboxRoot, StringComparison.OrdinalIgnoreCase))
            throw new UnauthorizedAccessException($"Plugin sandbox violation: path '{relativePath}' resolves outside the plugin directory.");

        // Runs after the prefix check, so every segment it walks lies under the root.
        RejectReparsePoints(full);

        return full;
    }

    public bool IsPathAllowed(string relativePath)
    {
        // Turns any validation failure into false rather than an exception.
        try { ValidatePath(relativePath); return true; }
        catch { return false; }
    }

    public string ReadText(string relativePath) => File.ReadAllText(ValidatePath(relativePath));

    public void WriteText(string relativePath, string content)
    {
        string full = ValidatePath(relativePath);
        string? dir = Path.GetDirectoryName(full);
        // Missing parent folders inside the sandbox are created before writing.
        if (dir != null && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
        File.WriteAllText(full, content);
    }

    public byte[] ReadBytes(string relativePath) => File.ReadAllBytes(ValidatePath(relativePath));

    public void WriteBytes(string relativePath, byte[] data)
    {
        string full = ValidatePath(relativePath);
        string? dir = Path.GetDirectoryName(full);
        if (dir != null && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
        File.WriteAllBytes(full, data);
    }

    public bool FileExists(string relativePath)
    {
        // An invalid path reads as "does not exist" instead of throwing.
        try { return File.Exists(ValidatePath(relativePath)); }
        catch { return false; }
    }

    public void DeleteFile(string relativePath) => File.Delete(ValidatePath(relativePath));

    private void RejectReparsePoints(string fullPath)
    {
        // The path is split below the root and checked one segment at a time. For "a\b\c.txt", it
        // checks root\a, then root\a\b, then root\a\b\c.txt.
        string relative = fullPath.Substring(_sandboxRoot.Length).TrimStart(Path.DirectorySeparatorChar);
        string current = _sandboxRoot;

        foreach (var segment in relative.Split(Path.DirectorySeparatorChar))
        {
            current = Path.Combine(current, segment);
            try
            {
                // Segments that do not exist yet pass, so new files and folders can be written.
                if (File.Exists(current))
                {
                    var fi = new FileInfo(current);
                    if (fi.Attributes.HasFlag(FileAttributes.ReparsePoint))
                        throw new UnauthorizedAccessException($"Plugin sandbox violation: '{segment}' is a symbolic link.");
                }
                else if (Directory.Exists(current))
                {
                    var di = new DirectoryInfo(current);
                    if (di.Attributes.HasFlag(FileAttributes.ReparsePoint))
                        throw new UnauthorizedAccessException($"Plugin sandbox violation: '{segment}' is a symbolic link or junction.");
                }
            }
            catch (UnauthorizedAccessException) { throw; }
            catch { }
        }
    }
}

public sealed class PluginSettingsSchema
{
    /// <summary>
    /// Starts as an empty list.
    /// </summary>
    public List<PluginSettingField> Fields { get; set; } = new();
}
