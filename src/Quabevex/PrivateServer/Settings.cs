using System;
using System.IO;
using System.Text.Json;

namespace Quabevex.PrivateServer;

/// <summary>
/// The user's choices, kept as settings.json in the data folder; whoever changes one saves.
/// </summary>
public class Settings
{
    private string _path = "";

    public static string DefaultDataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Quabevex", "PrivateServer");

    public string InterfaceLanguage { get; set; } = "en";
    public bool AutoCheckUpdate { get; set; }
    public string UpdateChannel { get; set; } = "stable";
    public string ScenarioLanguage { get; set; } = "ja";
    public string UpdateUrl { get; set; } = "http://127.0.0.1:8000";
    public string? InstalledVersion { get; set; }
    public int Port { get; set; } = 44460;

    /// <summary>Reads settings.json from the data folder, or the defaults when there is none.</summary>
    public static Settings Load(string dataFolder)
    {
        var path = Path.Combine(dataFolder, "settings.json");
        var settings = File.Exists(path) ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(path))! : new Settings();
        settings._path = path;
        return settings;
    }

    public void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
}
