/*
 * Base of the UI tests, and the headless Avalonia app they run in. Each test instance gets a new
 * temporary folder, writes a settings.json there with its own port and update settings, and starts
 * MainWindowViewModel on it. On disposal it stops every server it started and deletes the folder.
 * Get fetches a path from the test's server over HTTPS, accepting any certificate and returning
 * the thumbprint it saw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Headless;
using Quabevex.PrivateServer.GUI;
using Quabevex.PrivateServer.GUI.ViewModels;

[assembly: AvaloniaTestApplication(typeof(Quabevex.PrivateServer.Tests.ProgramTest))]
// All tests share the one headless UI thread.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Quabevex.PrivateServer.Tests;

/// <summary>Each test gets a data folder of its own and a free port; its servers stop after it.</summary>
public class ProgramTest : IDisposable
{
    /// <summary>
    /// Every view model that StartProgram made, so that Dispose can stop their servers before the
    /// folder is deleted.
    /// </summary>
    private readonly List<MainWindowViewModel> _started = new();

    protected string DataFolder { get; } = Directory.CreateTempSubdirectory().FullName;
    protected int Port { get; } = FreePort();

    /// <summary>
    /// Found through the AvaloniaTestApplication attribute; configures App on the headless platform
    /// instead of platform detection.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    protected static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back before the listener stops so
        // the server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts the program's parts as the App does, on this test's folder and port.</summary>
    protected MainWindowViewModel StartProgram(string updateUrl = "http://127.0.0.1:9", bool autoCheckUpdate = false)
    {
        var path = Path.Combine(DataFolder, "settings.json");
        // Written once per folder, so a second StartProgram in the same test reads the existing
        // file, including changes saved since.
        if (!File.Exists(path))
        {
            // Only Port, UpdateUrl and AutoCheckUpdate are written; the other settings keep their
            // defaults when loaded.
            File.WriteAllText(path, JsonSerializer.Serialize(new { Port, UpdateUrl = updateUrl, AutoCheckUpdate = autoCheckUpdate }));
        }
        var program = new MainWindowViewModel(DataFolder);
        _started.Add(program);
        return program;
    }

    protected async Task<(HttpStatusCode Status, string Body, string Thumbprint)> Get(string path)
    {
        var thumbprint = "";
        using var http = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, certificate, _, _) =>
            {
                // Recorded during the TLS handshake, before the response arrives.
                thumbprint = certificate!.Thumbprint;
                // Returning true accepts the self-signed certificate.
                return true;
            },
        });
        var response = await http.GetAsync($"https://127.0.0.1:{Port}/{path}");
        return (response.StatusCode, await response.Content.ReadAsStringAsync(), thumbprint);
    }

    public void Dispose()
    {
        // Stopping closes each listener, so its port is released before the next test.
        _started.ForEach(program => program.Host.Stop(ServerState.Stopped));
        Directory.Delete(DataFolder, true);
    }
}
