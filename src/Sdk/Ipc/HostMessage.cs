using System.Text.Json.Serialization;

namespace TouchDial.Sdk.Ipc;

/// <summary>
/// One message on the channel; Type is one of <see cref="HostMessageType"/>'s names and says which
/// of the other properties it carries.
/// </summary>
public sealed class HostMessage
{
    public string Type { get; set; } = "";
    public string? ActionId { get; set; }
    public List<RemoteActionInfo>? Actions { get; set; }
    public PluginSettingsSchema? Schema { get; set; }
    public string? Message { get; set; }
    public string? Language { get; set; }
    public string? Key { get; set; }
    public string? Value { get; set; }
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }
    public int Left { get; set; }
    public int Top { get; set; }
    public int Right { get; set; }
    public int Bottom { get; set; }
    public long Handle { get; set; }
}

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault)]
[JsonSerializable(typeof(HostMessage))]
internal partial class HostJsonContext : JsonSerializerContext
{
}
