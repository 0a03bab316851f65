/*
 * Tests that pack a folder of images into a .tdial zip with a JSON manifest, and that unpack such
 * a zip under the temporary home's Documents/TouchDial/IconPacks. Every test gets a fresh "Neon"
 * folder holding images whose extensions vary in case, plus a text file and an image in a
 * subfolder. The "Documents" collection hands in the shared TempHome fixture, which points HOME at
 * a temporary root. Dispose removes both the temporary tree and any imported packs.
 */
using System.IO.Compression;
using System.Text.Json;
using Windows.Storage;

namespace TouchDial.Tests;

[Collection("Documents")]
public sealed class IconPackManagerTests : IDisposable
{
    private readonly TempHome _home;
    private readonly string _temp = Directory.CreateTempSubdirectory("tdial-icons").FullName;
    private readonly string _icons;
    private readonly string _packs;

    public IconPackManagerTests(TempHome home)
    {
        _home = home;
        _icons = Path.Combine(_temp, "Neon");
        _packs = Path.Combine(_temp, "packs");
        Directory.CreateDirectory(Path.Combine(_icons, "sub"));
        // The five image files are the ones expected in a pack. The tests expect readme.txt and
        // sub/inner.png to be left out, so extensions match regardless of case and subfolders are
        // not walked.
        foreach (var file in new[] { "play.png", "Stop.JPG", "mute.Jpeg", "vol.svg", "home.bmp", "readme.txt", "sub/inner.png" })
            File.WriteAllText(Path.Combine(_icons, file), file);
    }

    public void Dispose()
    {
        Directory.Delete(_temp, recursive: true);
        // TempHome is shared by the whole collection, so a pack imported by one test would
        // otherwise still be in place when the next test starts.
        string imported = Path.Combine(_home.Documents, "TouchDial", "IconPacks");
        if (Directory.Exists(imported)) Directory.Delete(imported, recursive: true);
    }

    /// <summary>
    /// Both sides of every comparison are sorted with Order(), so the order of this list does not
    /// matter.
    /// </summary>
    private static readonly string[] Images = { "home.bmp", "mute.Jpeg", "play.png", "Stop.JPG", "vol.svg" };

    [Fact]
    public async Task CreateIconPackPacksTopLevelImagesWithAManifest()
    {
        var folder = await StorageFolder.GetFolderFromPathAsync(_icons);

        // Nothing here creates _packs, so the call itself has to create the output folder.
        string? pack = await IconPackManager.CreateIconPackAsync(folder, _packs);

        Assert.Equal(Path.Combine(_packs, "Neon.tdial"), pack);
        using var archive = ZipFile.OpenRead(pack!);
        var manifest = Assert.Single(archive.Entries, e => e.Name.EndsWith(".json"));
        // The manifest is named after the folder plus "_" and four lowercase hex digits. The
        // suffix varies, so only its pattern is checked.
        Assert.Matches("^Neon_[0-9a-f]{4}\\.json$", manifest.FullName);
        Assert.Equal(Images.Order(), archive.Entries.Where(e => e != manifest).Select(e => e.FullName).Order());
        using var json = manifest.Open();
        var config = JsonSerializer.Deserialize<IconPackConfig>(json)!;
        // Count is 5 because it matches the five entries in Images.
        Assert.Equal(("IconPack", "Neon", 5), (config.Type, config.Name, config.Count));
        Assert.Equal(Images.Order(), config.Icons.Order());

        // Packing the same folder again yields "Neon (1).tdial" instead of overwriting the first
        // pack. A null folder yields null rather than an exception.
        Assert.Equal(Path.Combine(_packs, "Neon (1).tdial"), await IconPackManager.CreateIconPackAsync(folder, _packs));
        Assert.Null(await IconPackManager.CreateIconPackAsync(null!, _packs));
    }

    [Fact]
    public async Task ImportIconPackReplacesThePackFolderUnderDocuments()
    {
        string pack = (await IconPackManager.CreateIconPackAsync(await StorageFolder.GetFolderFromPathAsync(_icons), _packs))!;
        // The folder name comes from the manifest's Name, "Neon", not from the archive's file
        // name.
        string destination = Path.Combine(_home.Documents, "TouchDial", "IconPacks", "Neon");

        Assert.True(await IconPackManager.ImportIconPackAsync(pack));
        // This file is planted between two imports, so the second import must replace the folder
        // rather than merge into it.
        File.WriteAllText(Path.Combine(destination, "stale.png"), "old");
        Assert.True(await IconPackManager.ImportIconPackAsync(pack));

        var files = Directory.GetFiles(destination).Select(Path.GetFileName).ToList();
        // 6 counts the five images plus the manifest.
        Assert.Equal(6, files.Count);
        Assert.All(Images, image => Assert.Contains(image, files));
        Assert.DoesNotContain("stale.png", files);

        // This hand-built pack has only a directory entry and a manifest without Count or Icons.
        // After importing it, the folder must hold just Neon.json, so the directory entry writes
        // no file and the earlier images are cleared again.
        string zipped = Path.Combine(_temp, "Neon.tdial");
        using (var archive = ZipFile.Open(zipped, ZipArchiveMode.Create))
        {
            archive.CreateEntry("icons/");
            using var writer = new StreamWriter(archive.CreateEntry("Neon.json").Open());
            writer.Write("{\"Type\":\"IconPack\",\"Name\":\"Neon\"}");
        }
        Assert.True(await IconPackManager.ImportIconPackAsync(zipped));
        Assert.Equal(new[] { "Neon.json" }, Directory.GetFiles(destination).Select(Path.GetFileName));
    }

    [Fact]
    public async Task ImportIconPackRefusesMissingBrokenAndForeignArchives()
    {
        // There are three failure cases. A missing file and a file that is not a zip give false. A
        // zip whose manifest Type is not "IconPack" throws with the message checked below.
        string notZip = Path.Combine(_temp, "text.tdial");
        File.WriteAllText(notZip, "not a zip");
        string foreign = Path.Combine(_temp, "theme.tdial");
        // The writer is disposed before the archive, so the entry's content is complete before the
        // zip is closed.
        using (var archive = ZipFile.Open(foreign, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("theme.json").Open()))
            writer.Write("{\"Type\":\"Theme\",\"Name\":\"Dark\"}");

        Assert.False(await IconPackManager.ImportIconPackAsync(Path.Combine(_temp, "missing.tdial")));
        Assert.False(await IconPackManager.ImportIconPackAsync(notZip));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => IconPackManager.ImportIconPackAsync(foreign));
        Assert.Equal("The selected file is not a valid Icon Pack.", error.Message);
    }
}
