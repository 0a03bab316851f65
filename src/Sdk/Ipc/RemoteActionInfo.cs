/*
 * Holds a remote action's Id and Name, both defaulting to empty strings.
 */
namespace TouchDial.Sdk.Ipc;

public sealed class RemoteActionInfo
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}
