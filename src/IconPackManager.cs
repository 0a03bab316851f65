/*
 * Packs an icon folder into a ".tdial" archive and unpacks such archives into the user's icon pack
 * library. The archive is a zip holding a JSON manifest at its root, the folder's image files and,
 * when present, the app's icon. Creating returns the written archive path, or null on any failure.
 * Importing checks the root manifest before extracting into Documents\TouchDial\IconPacks\<archive
 * file name>. It returns true or false, but throws InvalidOperationException when the archive is
 * not a valid pack, so the caller can show that message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage;

namespace TouchDial;

public static class IconPackManager
{
    /// <summary>
    /// Every exception is caught below, so a null folder, an unwritable destination or a failed
    /// read all give null rather than an exception.
    /// </summary>
    public static async Task<string?> CreateIconPackAsync(StorageFolder sourceFolder, string destinationFolder)
    {
        try
        {
            if (sourceFolder == null) return null;

            Directory.CreateDirectory(destinationFolder);

            string name = sourceFolder.Name;
            // Only the folder's top-level files are listed. The same list is walked again when
            // copying, so the manifest and the archive entries match.
            var files = await sourceFolder.GetFilesAsync();
            var iconNames = new List<string>();

            foreach (var file in files)
            {
                // The extension is lower-cased, so ".PNG" and ".png" both count. Files with any
                // other extension are left out of both the manifest and the archive.
                string ext = file.FileType.ToLower();
                if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".svg" || ext == ".bmp")
                {
                    iconNames.Add(file.Name);
                }
            }

            var config = new IconPackConfig
            {
                Name = name,
                Count = iconNames.Count,
                Icons = iconNames
            };

            // The manifest is serialised once, and this exact string is both hashed and written,
            // so the suffix always matches the stored content.
            string json = JsonSerializer.Serialize(config, IconPackJsonContext.Default.IconPackConfig);

            string hashSuffix = "";
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(json));
                var hashStr = BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
                // The suffix is the last four hex characters of the SHA-256 of the manifest. A
                // digest ending in "…9f3a" for a folder named Icons gives the entry
                // "Icons_9f3a.json", so the entry name changes whenever the name or icon list
                // changes.
                hashSuffix = hashStr.Substring(hashStr.Length - 4);
            }
            string jsonEntryName = $"{name}_{hashSuffix}.json";

            // If "Icons.tdial" exists, "Icons (1).tdial", then "Icons (2).tdial" and so on are
            // tried until a free name is found, so an existing file is never overwritten.
            string tdialPath = Path.Combine(destinationFolder, name + ".tdial");
            int dupCount = 1;
            while (File.Exists(tdialPath))
            {
                tdialPath = Path.Combine(destinationFolder, $"{name} ({dupCount}).tdial");
                dupCount++;
            }

            // The archive is disposed before its stream, and that is when the zip directory is
            // written. The file is only a complete zip once this block ends.
            using (var stream = new FileStream(tdialPath, FileMode.Create))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                // The manifest sits at the archive root, which is where the import looks for a
                // ".json" entry.
                var jsonEntry = archive.CreateEntry(jsonEntryName);
                using (var writer = new StreamWriter(jsonEntry.Open()))
                {
                    await writer.WriteAsync(json);
                }

                foreach (var file in files)
                {
                    // Each icon is stored under its bare file name at the archive root.
                    if (!iconNames.Contains(file.Name)) continue;

                    var entry = archive.CreateEntry(file.Name);
                    using var entryStream = entry.Open();
                    using var sourceStream = await file.OpenStreamForReadAsync();
                    await sourceStream.CopyToAsync(entryStream);
                }

                // The app icon is taken from the Assets folder beside the running program. If it
                // is absent, the entry is simply left out.
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string icoPath = Path.Combine(baseDir, "Assets", "TouchDial.ico");
                if (File.Exists(icoPath))
                {
                    var icoEntry = archive.CreateEntry("TouchDial.ico");
                    using var icoEntryStream = icoEntry.Open();
                    using var icoSourceStream = new FileStream(icoPath, FileMode.Open, FileAccess.Read);
                    await icoSourceStream.CopyToAsync(icoEntryStream);
                }
            }

            return tdialPath;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static async Task<bool> ImportIconPackAsync(string tdialPath)
    {
        try
        {
            if (!File.Exists(tdialPath)) return false;

            string iconPacksRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TouchDial", "IconPacks");
            Directory.CreateDirectory(iconPacksRoot);

            using (var archive = ZipFile.OpenRead(tdialPath))
            {
                // The pack folder is named after the archive file, not the manifest's Name. "Icons
                // (1).tdial" therefore lands in IconPacks\Icons (1).
                string packDirName = Path.GetFileNameWithoutExtension(tdialPath);
                // Only a root-level entry counts. Nested entries contain "/" in FullName, and the
                // first match wins if there are several.
                var jsonEntry = archive.Entries.FirstOrDefault(e => e.Name.EndsWith(".json") && !e.FullName.Contains("/"));

                bool isValid = false;
                if (jsonEntry != null)
                {
                    using var stream = jsonEntry.Open();
                    // A parse error is swallowed here and leaves isValid false, so a malformed
                    // manifest ends in the same exception as a wrong Type.
                    try
                    {
                        var config = JsonSerializer.Deserialize(stream, IconPackJsonContext.Default.IconPackConfig);
                        // The manifest's Type must equal "IconPack", ignoring case. A missing or
                        // different Type rejects the archive.
                        if (config != null && string.Equals(config.Type, "IconPack", StringComparison.OrdinalIgnoreCase))
                        {
                            isValid = true;
                        }
                    }
                    catch { }
                }

                if (!isValid)
                {
                    throw new InvalidOperationException("The selected file is not a valid Icon Pack.");
                }

                string destDir = Path.Combine(iconPacksRoot, packDirName);
                // Importing an archive with the same file name again replaces the whole existing
                // pack folder rather than merging into it.
                if (Directory.Exists(destDir))
                {
                    Directory.Delete(destDir, recursive: true);
                }
                Directory.CreateDirectory(destDir);

                foreach (var entry in archive.Entries)
                {
                    // Any entry whose path contains ".." is skipped. An empty Name marks a folder
                    // entry.
                    if (entry.FullName.Contains("..") || entry.Name.Length == 0) continue;
                    // Folder entries are skipped and file entries are flattened to their file name,
                    // so same-named files in different archive folders overwrite each other.
                    string entryPath = Path.Combine(destDir, entry.Name);
                    entry.ExtractToFile(entryPath, overwrite: true);
                }
            }

            return true;
        }
        catch (InvalidOperationException)
        {
            // Rethrown so an invalid pack reaches the caller as an exception, while all other
            // failures fall through to false.
            throw;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
