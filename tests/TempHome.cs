namespace TouchDial.Tests;

/// <summary>
/// Points HOME at a temp folder holding Documents/ (MyDocuments reads as "" without it) and removes
/// it afterwards. Tests that read Documents share it through the "Documents" collection.
/// </summary>
public sealed class TempHome : IDisposable
{
    private readonly string? _oldHome = Environment.GetEnvironmentVariable("HOME");
    public string Root { get; } = Directory.CreateTempSubdirectory("tdial-home").FullName;
    public string Documents => Path.Combine(Root, "Documents");

    public TempHome()
    {
        Directory.CreateDirectory(Documents);
        Environment.SetEnvironmentVariable("HOME", Root);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Directory.Delete(Root, recursive: true);
    }
}

[CollectionDefinition("Documents")]
public sealed class DocumentsCollection : ICollectionFixture<TempHome>
{
}
