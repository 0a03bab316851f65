/*
 * Packs and imports an icon folder, then lists the files in the folder the import is expected to
 * fill; after that it sets up a plugin context under the same temp work folder, registers one
 * action, writes and reads back one sandboxed setting, and prints the log.
 */
using TouchDial;
using TouchDial.Sdk;
using Windows.Storage;

// Packs the icon folder named by the first argument into a .tdial and imports it.
var work = Directory.CreateTempSubdirectory("touchdial-example").FullName;
var folder = await StorageFolder.GetFolderFromPathAsync(args[0]);
string? pack = await IconPackManager.CreateIconPackAsync(folder, work);
Console.WriteLine($"Pack: {pack}");
// The && skips the import when packing returned null.
if (pack != null && await IconPackManager.ImportIconPackAsync(pack))
{
    // Rebuilds the import target from MyDocuments, so a pack "x.tdial" is listed from
    // Documents/TouchDial/IconPacks/x.
    string imported = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TouchDial", "IconPacks", Path.GetFileNameWithoutExtension(pack));
    Console.WriteLine($"Imported into {imported}:");
    foreach (var file in Directory.GetFiles(imported).Order())
        Console.WriteLine($"  {Path.GetFileName(file)}");
}

// Gives a plugin folder its context, as the host does.
var context = new PluginContext(Directory.CreateDirectory(Path.Combine(work, "Plugin")).FullName);
context.RegisterAction("hello", "Say hello", () => Console.WriteLine("Hello from the action"));
context.Sandbox.WriteText("settings.txt", "volume=7");
context.Log("Example plugin started");
Console.WriteLine($"Actions: {string.Join(", ", context.RegisteredActions.Select(a => a.Name))}");
Console.WriteLine($"Sandbox read: {context.Sandbox.ReadText("settings.txt")}");
Console.Write($"Log: {File.ReadAllText(context.LogFilePath)}");
