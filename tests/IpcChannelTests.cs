/*
 * Tests that IpcChannel carries HostMessage values over a stream in both directions. The first
 * test runs a real named-pipe pair. It writes stray blank lines straight to the pipe, sends a text
 * containing a newline, and expects Receive to return null once the plugin side is closed. The
 * second test uses one MemoryStream as both ends: it writes, rewinds, and reads back a settings
 * schema, checking both the raw JSON and the decoded fields.
 */
using System.IO.Pipes;
using System.Text;
using TouchDial.Sdk;
using TouchDial.Sdk.Ipc;

namespace TouchDial.Tests;

public sealed class IpcChannelTests
{
    [Fact]
    public async Task PluginAndHostExchangeMessagesAcrossADuplexStream()
    {
        string name = "tdial-" + Guid.NewGuid().ToString("N");
        using var hostStream = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        using var pluginStream = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Both sides must run at once: awaiting WaitForConnectionAsync alone would never finish,
        // because the client would not have started connecting.
        await Task.WhenAll(hostStream.WaitForConnectionAsync(), pluginStream.ConnectAsync());
        using var host = new IpcChannel(hostStream);
        // This channel has no using, because the test disposes it halfway through to check sending
        // after disposal.
        var plugin = new IpcChannel(pluginStream);

        // The context only supplies the registered actions. Each action is mapped to a
        // RemoteActionInfo carrying just its Id and Name, because the handler delegate cannot
        // cross the pipe.
        var context = new PluginContext(Path.GetTempPath());
        context.RegisterAction("next", "Next track", () => { });
        plugin.Send(new HostMessage
        {
            Type = HostMessageType.DiscoverResult,
            Actions = context.RegisteredActions.Select(a => new RemoteActionInfo { Id = a.Id, Name = a.Name }).ToList(),
        });
        // These blank lines bypass the channel. The second host.Receive must skip them and still
        // return the Log message.
        pluginStream.Write("\n\n"u8);
        // The newline inside Message must survive the trip intact rather than split the message.
        plugin.Send(new HostMessage { Type = HostMessageType.Log, Message = "line one\nline two" });

        var discovered = host.Receive();
        Assert.Equal(HostMessageType.DiscoverResult, discovered!.Type);
        var action = Assert.Single(discovered.Actions!);
        Assert.Equal(("next", "Next track"), (action.Id, action.Name));
        var log = host.Receive();
        Assert.Equal((HostMessageType.Log, "line one\nline two"), (log!.Type, log.Message));

        // The same duplex pipe carries messages from host to plugin, using the byte colour fields.
        host.Send(new HostMessage { Type = HostMessageType.SetRingColor, R = 255, G = 128, B = 1 });
        var color = plugin.Receive();
        Assert.Equal((HostMessageType.SetRingColor, (byte)255, (byte)128, (byte)1), (color!.Type, color.R, color.G, color.B));

        plugin.Dispose();
        // Sending on a disposed channel must not throw. The null at the end shows that nothing
        // reached the host.
        plugin.Send(new HostMessage { Type = HostMessageType.Log, Message = "dropped" });
        pluginStream.Dispose();
        // Once the plugin end of the pipe is closed, Receive returns null instead of throwing.
        Assert.Null(host.Receive());
    }

    [Fact]
    public void SettingsSchemaTravelsWholeWithTypesByName()
    {
        var schema = new PluginSettingsSchema
        {
            Fields =
            {
                new PluginSettingField { Key = "mode", Label = "Mode", Type = PluginSettingType.Dropdown, Value = "Fast", Options = new() { "Fast", "Slow" } },
                new PluginSettingField { Key = "speed", Label = "Speed", Type = PluginSettingType.Slider, Value = "2.5", Min = 0.5, Max = 10 },
            },
        };
        using var stream = new MemoryStream();
        // The MemoryStream is written and then read back by the same channel, which is why
        // Position is reset before Receive.
        using var channel = new IpcChannel(stream);

        channel.Send(new HostMessage { Type = HostMessageType.DiscoverResult, Schema = schema });
        // ToArray copies the whole buffer whatever the Position, so the raw JSON is captured
        // before rewinding.
        string line = Encoding.UTF8.GetString(stream.ToArray());
        stream.Position = 0;
        var received = channel.Receive()!.Schema!;

        // The property name is camelCase and the enum is written by name ("Dropdown"), not by
        // number.
        Assert.Contains("\"type\":\"Dropdown\"", line);
        Assert.Equal(2, received.Fields.Count);
        var (mode, speed) = (received.Fields[0], received.Fields[1]);
        Assert.Equal(("mode", "Mode", PluginSettingType.Dropdown, "Fast"), (mode.Key, mode.Label, mode.Type, mode.Value));
        Assert.Equal(new[] { "Fast", "Slow" }, mode.Options);
        // Max was set from the int 10, so it reads back as 10.0.
        Assert.Equal(("speed", "Speed", PluginSettingType.Slider, "2.5", 0.5, 10.0), (speed.Key, speed.Label, speed.Type, speed.Value, speed.Min, speed.Max));
    }
}
