using System.Text;
using System.Text.Json;

namespace TouchDial.Sdk.Ipc;

/// <summary>
/// NDJSON-based IPC channel. Each message is one JSON object terminated by '\n'.
/// Thread-safe for concurrent sends; receive must be called from a single reader thread.
/// </summary>
public sealed class IpcChannel : IDisposable
{
    private readonly StreamReader _reader;
    private readonly StreamWriter _writer;
    private readonly object _writeLock = new();
    private bool _disposed;

    public IpcChannel(Stream stream)
    {
        // No byte order mark is written or expected, since a BOM would prefix the first JSON line
        // and break its parse.
        var encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        _reader = new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks: false,
            bufferSize: 65536, leaveOpen: true);
        // AutoFlush stays off so Send can flush once per complete line inside the lock.
        _writer = new StreamWriter(stream, encoding, bufferSize: 65536, leaveOpen: true)
        {
            AutoFlush = false,
        };
    }

    public void Send(HostMessage message)
    {
        // Serializing outside the lock keeps the critical section down to the stream write.
        string json = JsonSerializer.Serialize(message, HostJsonContext.Default.HostMessage);
        lock (_writeLock)
        {
            // A send after Dispose is dropped silently instead of writing to a disposed writer.
            if (_disposed)
                return;
            _writer.Write(json);
            _writer.Write('\n');
            _writer.Flush();
        }
    }

    /// <summary>Blocks until a message is received or the stream is closed.</summary>
    public HostMessage? Receive()
    {
        string? line;
        do
        {
            line = _reader.ReadLine();
            if (line == null)
                return null; // EOF
        }
        while (line.Length == 0);

        return JsonSerializer.Deserialize(line, HostJsonContext.Default.HostMessage);
    }

    public void Dispose()
    {
        // Setting the flag under the write lock means no Send is mid-write when the writer is
        // disposed.
        lock (_writeLock)
        {
            if (_disposed)
                return;
            _disposed = true;
        }

        // Disposal errors are swallowed; leaveOpen means the underlying stream stays with the
        // caller.
        try
        {
            _writer.Dispose();
        }
        catch
        {
        }

        try
        {
            _reader.Dispose();
        }
        catch
        {
        }
    }
}
