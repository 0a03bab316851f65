/*
 * Tests for PluginContext: log lines appended to plugin.log, the live list of registered actions,
 * and the Sandbox's file access confined to the plugin folder. They also cover the
 * window-registration callback, events for ring-colour and language changes that fire only on a
 * real change, and the static HostWindows overlay tags. Each test gets its own temporary folder
 * with a "Plugin" subfolder. SharedPathTests joins the "Documents" collection instead, because
 * GetSharedPath works under the temporary home's Documents.
 */
using TouchDial.Sdk;

namespace TouchDial.Tests;

public sealed class PluginContextTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temporary folder.
    /// </summary>
    private readonly string _temp = Directory.CreateTempSubdirectory("tdial-plugin").FullName;
    private readonly PluginContext _context;

    public PluginContextTests()
    {
        // The context is rooted at a "Plugin" subfolder so that a sibling folder can sit beside it
        // for the escape tests.
        Directory.CreateDirectory(Path.Combine(_temp, "Plugin"));
        _context = new PluginContext(Path.Combine(_temp, "Plugin"));
    }

    public void Dispose() => Directory.Delete(_temp, recursive: true);

    [Fact]
    public void LogAppendsInfoAndErrorLinesWithTheException()
    {
        _context.Log("started");
        _context.LogError("failed", new InvalidOperationException("boom"));

        // The log is written to plugin.log inside the folder passed to the constructor.
        string log = File.ReadAllText(Path.Combine(_temp, "Plugin", "plugin.log"));
        Assert.Contains("[INFO] started", log);
        Assert.Contains("[ERROR] failed", log);
        // The exception text follows "Exception: " and begins with the exception's full type name
        // and then its message.
        Assert.Contains("Exception: System.InvalidOperationException: boom", log);
    }

    [Fact]
    public void RegisteredActionsShowLaterRegistrationsAndRunTheirHandler()
    {
        // The list is taken before registering, and the Single check below still finds the action,
        // so RegisteredActions is a live view rather than a snapshot.
        var actions = _context.RegisteredActions;
        bool ran = false;
        _context.RegisterAction("mute", "Mute", () => ran = true);

        var action = Assert.Single(actions);
        Assert.Equal(("mute", "Mute"), (action.Id, action.Name));
        action.Handler();
        Assert.True(ran);
    }

    [Fact]
    public void SandboxReadsAndWritesUnderItsFolderAndCreatesParents()
    {
        var sandbox = _context.Sandbox;
        // Neither "data" nor "data/deep" exists yet, so each write has to create its parent
        // folders. Forward slashes are accepted as separators.
        sandbox.WriteText("data/notes.txt", "hello");
        sandbox.WriteBytes("data/deep/blob.bin", new byte[] { 1, 2, 3 });

        Assert.Equal("hello", File.ReadAllText(Path.Combine(_temp, "Plugin", "data", "notes.txt")));
        Assert.Equal("hello", sandbox.ReadText("data/notes.txt"));
        Assert.Equal(new byte[] { 1, 2, 3 }, sandbox.ReadBytes("data/deep/blob.bin"));
        Assert.True(sandbox.FileExists("data/notes.txt"));
        sandbox.DeleteFile("data/notes.txt");
        Assert.False(sandbox.FileExists("data/notes.txt"));
    }

    [Fact]
    public void SandboxRefusesPathsOutsideItsFolderAndLinksInside()
    {
        // "Plugin2" starts with the same text as the sandbox folder "Plugin". Refusing it
        // therefore needs a comparison by whole folder, not by string prefix.
        string sibling = Path.Combine(_temp, "Plugin2");
        Directory.CreateDirectory(sibling);
        File.WriteAllText(Path.Combine(sibling, "secret.txt"), "secret");
        // "link/secret.txt" looks like a path inside the sandbox, but it resolves through the
        // symbolic link into the sibling folder.
        Directory.CreateSymbolicLink(Path.Combine(_temp, "Plugin", "link"), sibling);
        var sandbox = _context.Sandbox;

        // There are four ways out: the parent itself, the parent and then the sibling, an absolute
        // path, and a path through the link.
        foreach (var path in new[] { "..", "../Plugin2/secret.txt", Path.Combine(sibling, "secret.txt"), "link/secret.txt" })
        {
            Assert.False(sandbox.IsPathAllowed(path), path);
            // FileExists answers false for a refused path, while reading it throws
            // UnauthorizedAccessException.
            Assert.False(sandbox.FileExists(path), path);
            Assert.Throws<UnauthorizedAccessException>(() => sandbox.ReadText(path));
        }
        // Writing through the link is refused too, and the next line checks that no file appeared
        // in the sibling.
        Assert.Throws<UnauthorizedAccessException>(() => sandbox.WriteText("link/new.txt", "x"));
        Assert.False(File.Exists(Path.Combine(sibling, "new.txt")));
    }

    [Fact]
    public void RegisterWindowHandsTheWindowToTheHostRectangularByDefault()
    {
        var seen = new List<(object, WindowShape)>();
        // OnWindowRegistered is a settable delegate (assigned with =), not an event.
        _context.OnWindowRegistered = (window, shape) => seen.Add((window, shape));
        var first = new object();
        var second = new object();

        _context.RegisterWindow(first);
        // Without a shape argument, RegisterWindow passes Rectangular.
        _context.RegisterWindow(second, WindowShape.Circular);

        Assert.Equal(new[] { (first, WindowShape.Rectangular), (second, WindowShape.Circular) }, seen);
    }

    [Fact]
    public void OuterRingColorChangedFiresOnlyOnAChange()
    {
        var seen = new List<(byte, byte, byte)>();
        _context.OuterRingColorChanged += (r, g, b) => seen.Add((r, g, b));

        // Setting 0, 0, 0 raises nothing, because the starting colour already counts as 0, 0, 0.
        // Setting 10, 20, 30 fires once, and repeating it fires nothing.
        _context.SetOuterRingColor(0, 0, 0);
        _context.SetOuterRingColor(10, 20, 30);
        _context.SetOuterRingColor(10, 20, 30);

        Assert.Equal(new[] { ((byte)10, (byte)20, (byte)30) }, seen);
        Assert.Equal((10, 20, 30), (_context.OuterRingR, _context.OuterRingG, _context.OuterRingB));
    }

    [Fact]
    public void LanguageChangedFiresOnlyOnAChangeAndNullMeansEnglish()
    {
        var seen = new List<string>();
        _context.LanguageChanged += seen.Add;

        // The language starts as English. Assigning null then means English, so it raises nothing.
        // "German" fires, repeating "German" does not, and the final null fires "English".
        _context.CurrentLanguage = null!;
        _context.CurrentLanguage = "German";
        _context.CurrentLanguage = "German";
        _context.CurrentLanguage = null!;

        Assert.Equal(new[] { "German", "English" }, seen);
        Assert.Equal("English", _context.CurrentLanguage);
    }

    [Fact]
    public void HostWindowsRecognisesOnlyTaggedWindows()
    {
        // HostWindows is static, so a tag added here lasts for the rest of the test run.
        Assert.False(HostWindows.IsOverlayWindow(4242));
        HostWindows.TagAsOverlay(4242);

        Assert.True(HostWindows.IsOverlayWindow(4242));
        Assert.False(HostWindows.IsOverlayWindow(4243));
        // Tagging handle 0 has no effect; it is still not an overlay.
        HostWindows.TagAsOverlay(0);
        Assert.False(HostWindows.IsOverlayWindow(0));
    }
}

/// <summary>
/// This class joins the "Documents" collection to receive the TempHome fixture, so Documents lies
/// under a temporary HOME.
/// </summary>
[Collection("Documents")]
public sealed class SharedPathTests
{
    private readonly TempHome _home;

    public SharedPathTests(TempHome home) => _home = home;

    [Fact]
    public void GetSharedPathCreatesTheFolderUnderDocumentsAndRefusesBadNames()
    {
        // The shared folder does not depend on the plugin folder given here, only on Documents.
        var context = new PluginContext(_home.Root);

        string path = context.GetSharedPath("Presets");

        Assert.Equal(Path.Combine(_home.Documents, "TouchDial", "Presets"), path);
        Assert.True(Directory.Exists(path));
        // Names that are empty, whitespace, "..", or contain a dot, a slash or a backslash all
        // throw ArgumentException, so the name must be a single plain folder name.
        foreach (var name in new[] { "", " ", "..", "a.b", "a/b", "a\\b" })
            Assert.Throws<ArgumentException>(() => context.GetSharedPath(name));
    }
}
