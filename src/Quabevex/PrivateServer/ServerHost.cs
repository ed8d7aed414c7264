using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace Quabevex.PrivateServer;

public enum ServerState
{
    Stopped,
    Updating,
    Started,
}

/// <summary>
/// The program's parts over one data folder: the settings, the interface strings, the certificate,
/// the installed data package and the game server with its state.
/// </summary>
public class ServerHost
{
    public static readonly string[] InterfaceLanguages = { "en", "ja" };
    // The game's original Japanese first.
    public static readonly string[] ScenarioLanguages = { "ja", "en" };

    private GameServer? _server;

    public ServerHost(string dataFolder)
    {
        DataFolder = dataFolder;
        Directory.CreateDirectory(dataFolder);
        Settings = Settings.Load(dataFolder);
        Strings = LoadStrings(Settings.InterfaceLanguage);
        if (File.Exists(CertificatePath))
            Certificate = X509CertificateLoader.LoadPkcs12FromFile(CertificatePath, null);
        else
            ReissueCertificate();
    }

    public event Action? StateChanged;

    public string DataFolder { get; }
    public Settings Settings { get; }
    public IReadOnlyDictionary<string, string> Strings { get; }
    public X509Certificate2 Certificate { get; private set; } = null!;
    public ServerState State { get; private set; }
    public string CertificatePath => Path.Combine(DataFolder, "server.pfx");
    public string DeviceCertificatePath => Path.Combine(DataFolder, "device.cer");
    public string DataPackagePath => Path.Combine(DataFolder, "data");

    public static IReadOnlyDictionary<string, string> LoadStrings(string language)
    {
        using var stream = typeof(ServerHost).Assembly.GetManifestResourceStream($"Strings.{language}.json")!;
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
    }

    /// <summary>Starts the game server on the port from the settings; a port in use leaves it stopped.</summary>
    public void Start()
    {
        try
        {
            _server = new GameServer(Settings.Port, () => Certificate,
                () => Path.Combine(DataPackagePath, Settings.ScenarioLanguage));
            _server.Start();
            SetState(ServerState.Started);
        }
        catch (SocketException)
        {
            _server = null;
            SetState(ServerState.Stopped);
        }
    }

    /// <summary>Stops the game server; the state tells why (Stopped, or Updating).</summary>
    public void Stop(ServerState state)
    {
        _server?.Stop();
        _server = null;
        SetState(state);
    }

    /// <summary>
    /// Makes a new self-signed certificate with a new key, replacing the server's file and the
    /// certificate file for devices; later connections get the new one.
    /// </summary>
    public void ReissueCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Quabevex Private Server", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
        var pfx = certificate.Export(X509ContentType.Pfx);
        File.WriteAllBytes(CertificatePath, pfx);
        File.WriteAllBytes(DeviceCertificatePath, certificate.Export(X509ContentType.Cert));
        Certificate = X509CertificateLoader.LoadPkcs12(pfx, null);
    }

    private void SetState(ServerState state)
    {
        State = state;
        StateChanged?.Invoke();
    }
}
