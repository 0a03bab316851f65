// Stand-in for the Windows Runtime's Windows.Storage over the local file system: only the members
// that TouchDial calls.
namespace Windows.Storage;

public sealed class StorageFolder
{
    private readonly string _path;

    private StorageFolder(string path)
    {
        _path = path;
    }

    public string Name => Path.GetFileName(Path.TrimEndingDirectorySeparator(_path));

    /// <summary>
    /// The real StorageFolder.GetFolderFromPathAsync takes only an absolute path and fails when the
    /// folder does not exist. This stub accepts a relative path, resolving it against the current
    /// directory, and never checks that the folder exists, so a missing folder only fails later, in
    /// GetFilesAsync.
    /// </summary>
    public static Task<StorageFolder> GetFolderFromPathAsync(string path) =>
        Task.FromResult(new StorageFolder(Path.GetFullPath(path)));

    public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
    {
        IReadOnlyList<StorageFile> files = Directory.GetFiles(_path)
            .Order(StringComparer.OrdinalIgnoreCase)
            .Select(f => new StorageFile(f))
            .ToList();
        return Task.FromResult(files);
    }
}

public sealed class StorageFile
{
    private readonly string _path;

    internal StorageFile(string path)
    {
        _path = path;
    }

    public string Name => Path.GetFileName(_path);

    public string FileType => Path.GetExtension(_path);

    public Task<Stream> OpenStreamForReadAsync() => Task.FromResult<Stream>(File.OpenRead(_path));
}
