using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lorvevia.Core.Tests;

/// <summary>
/// smtp-sink announces AUTH but answers it with 250, where a client waits for 235. This relay on a
/// loopback port answers AUTH with 235 itself and passes every other line to smtp-sink and every
/// reply back, so a client that always authenticates can still deliver to smtp-sink.
/// </summary>
public sealed class SmtpAuthRelay : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public SmtpAuthRelay(string host, int port)
    {
        _listener.Start();
        _ = AcceptAsync(host, port);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    private async Task AcceptAsync(string host, int port)
    {
        try
        {
            while (true)
                _ = RelayAsync(await _listener.AcceptTcpClientAsync(), host, port);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
        }
    }

    private static async Task RelayAsync(TcpClient client, string host, int port)
    {
        using var _ = client;
        using var server = new TcpClient();
        await server.ConnectAsync(host, port);
        var toClient = client.GetStream();
        var toServer = server.GetStream();
        var writing = new SemaphoreSlim(1);

        async Task Reply(ReadOnlyMemory<byte> bytes)
        {
            await writing.WaitAsync();
            try { await toClient.WriteAsync(bytes); }
            finally { writing.Release(); }
        }

        var replies = Task.Run(async () =>
        {
            var buffer = new byte[8192];
            int read;
            while ((read = await toServer.ReadAsync(buffer)) > 0)
                await Reply(buffer.AsMemory(0, read));
        });

        var lines = new StreamReader(toClient, Encoding.Latin1);
        while (await lines.ReadLineAsync() is { } line)
        {
            if (line.StartsWith("AUTH ", StringComparison.OrdinalIgnoreCase))
                await Reply(Encoding.Latin1.GetBytes("235 2.7.0 Authentication successful\r\n"));
            else
                await toServer.WriteAsync(Encoding.Latin1.GetBytes(line + "\r\n"));
        }
        server.Client.Shutdown(SocketShutdown.Send);
        await replies;
    }

    public void Dispose() => _listener.Stop();
}
