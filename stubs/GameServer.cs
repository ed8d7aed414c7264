// Stand-in for the game server, which is not rebuilt here. It listens on the given port on every
// interface, over TLS with the program's certificate, and answers each HTTP request with the file
// at the request's path under the given folder (the chosen in-game language of the installed data
// package), or 404.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Quabevex.PrivateServer;

public class GameServer
{
    private readonly TcpListener _listener;
    private readonly Func<X509Certificate2> _certificate;
    private readonly Func<string> _root;

    public GameServer(int port, Func<X509Certificate2> certificate, Func<string> root)
    {
        _listener = new TcpListener(IPAddress.Any, port);
        _certificate = certificate;
        _root = root;
    }

    public void Start()
    {
        _listener.Start();
        // On the thread pool, so that no connection waits for the caller's (UI) thread.
        _ = Task.Run(AcceptAsync);
    }

    public void Stop() => _listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        try
        {
            using var _ = client;
            await using var tls = new SslStream(client.GetStream());
            await tls.AuthenticateAsServerAsync(_certificate());
            using var reader = new StreamReader(tls, leaveOpen: true);
            var target = (await reader.ReadLineAsync())?.Split(' ')[1] ?? "/";
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
            {
            }

            var root = Path.GetFullPath(_root()) + Path.DirectorySeparatorChar;
            var file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(target.Split('?')[0]).TrimStart('/')));
            var found = file.StartsWith(root) && File.Exists(file);
            var body = found ? await File.ReadAllBytesAsync(file) : Encoding.UTF8.GetBytes("Not Found");
            await tls.WriteAsync(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 {(found ? "200 OK" : "404 Not Found")}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
            await tls.WriteAsync(body);
        }
        catch (Exception)
        {
            // A client that breaks off or speaks no TLS only loses its own connection.
        }
    }
}
