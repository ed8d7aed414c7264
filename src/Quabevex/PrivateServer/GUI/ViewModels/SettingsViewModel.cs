/*
 * Backs the settings page. Each setter writes one field of the host's Settings and saves the file
 * at once, and list selections map UI indexes to stored values through the static language and
 * branch arrays. Update checks and downloads use a URL built from the update URL and the channel,
 * and while either runs, the busy flag turns off both update buttons. A download stops the server
 * in the Updating state, replaces the data package folder, records the new version and starts the
 * server again.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Quabevex.PrivateServer.GUI.ViewModels;

public class SettingsViewModel : ViewModelBase
{
    /// <summary>
    /// One client is shared by every instance.
    /// </summary>
    private static readonly HttpClient Http = new();

    /// <summary>
    /// Set for the whole of a check or a download, and read by AllowCheckUpdate and
    /// AllowDownloadUpdate.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// The version the channel offers when it differs from the installed one; null when none was
    /// found, after a channel switch, or once it has been installed.
    /// </summary>
    private string? _newVersion;
    private string _updateStatus = "";

    public SettingsViewModel(ServerHost host)
        : base(host)
    {
        // The reissue button follows the host state through this handler.
        host.StateChanged += () => Raise(nameof(CanReissueCert));
    }

    public string SETTINGS_CATEGORY_GENERAL => Text();
    public string SETTINGS_GENERAL_LANGUAGE => Text();
    public string SETTINGS_INFO_REQUIRE_RESTART => Text();
    public string SETTINGS_GENERAL_AUTO_UPDATE => Text();
    public string SETTINGS_GENERAL_UPDATE_CHANNEL => Text();
    public string SETTINGS_GENERAL_CHECK_UPDATE => Text();
    public string SETTINGS_GENERAL_CHECK_UPDATE_BUTTON => Text();
    public string SETTINGS_GENERAL_UPDATE_NOW_BUTTON => Text();
    public string SETTINGS_CATEGORY_IN_GAME => Text();
    public string SETTINGS_IN_GAME_LANGUAGE => Text();
    public string SETTINGS_INFO_TRANSLATION_PROVIDER => Text();
    public string SETTINGS_CATEGORY_SECURITY => Text();
    public string SETTINGS_SECURITY_REISSUE_CERT => Text();
    public string SETTINGS_INFO_REISSUE_CERT => Text();
    public string SETTINGS_SECURITY_REISSUE_BUTTON => Text();

    // Each language by its own name.
    public string[] InterfaceLanguages { get; } = ServerHost.InterfaceLanguages.Select(LanguageName).ToArray();
    /// <summary>
    /// Each entry loads that language's strings to read its name, keeping the order of the
    /// ServerHost arrays so that indexes line up with them.
    /// </summary>
    public string[] ScenarioLanguages { get; } = ServerHost.ScenarioLanguages.Select(LanguageName).ToArray();
    /// <summary>
    /// UpdateChannelSelected maps positions in this array to the stored channel name.
    /// </summary>
    public string[] AvailableBranches { get; } = { "stable", "beta" };

    /// <summary>Saved at once; the interface shows it from the next start.</summary>
    public int InterfaceLanguagesSelected
    {
        // IndexOf gives -1 when the stored language is not in the list.
        get => Array.IndexOf(ServerHost.InterfaceLanguages, Host.Settings.InterfaceLanguage);
        // An index outside the array throws inside the change, before anything is saved.
        set => Save(() => Host.Settings.InterfaceLanguage = ServerHost.InterfaceLanguages[value]);
    }

    public int ScenarioLanguagesSelected
    {
        get => Array.IndexOf(ServerHost.ScenarioLanguages, Host.Settings.ScenarioLanguage);
        set => Save(() => Host.Settings.ScenarioLanguage = ServerHost.ScenarioLanguages[value]);
    }

    public bool AutoCheckUpdate
    {
        get => Host.Settings.AutoCheckUpdate;
        set => Save(() => Host.Settings.AutoCheckUpdate = value);
    }

    public int UpdateChannelSelected
    {
        // For example, a stored channel "beta" gives 1, and an unknown name gives -1.
        get => Array.IndexOf(AvailableBranches, Host.Settings.UpdateChannel);
        set
        {
            Save(() => Host.Settings.UpdateChannel = AvailableBranches[value]);
            // A version found on the other channel is no longer the one to download.
            _newVersion = null;
            Raise(nameof(AllowDownloadUpdate));
        }
    }

    public bool AllowCheckUpdate => !_busy;
    public bool AllowDownloadUpdate => !_busy && _newVersion != null;
    public bool CanReissueCert => Host.State != ServerState.Updating;

    public string UpdateStatus
    {
        get => _updateStatus;
        private set
        {
            _updateStatus = value;
            Raise(nameof(UpdateStatus));
        }
    }

    /// <summary>
    /// For example, an update URL U and the channel beta give U/beta/, to which version.txt or
    /// update.zip is appended.
    /// </summary>
    private string ChannelUrl => $"{Host.Settings.UpdateUrl}/{Host.Settings.UpdateChannel}/";

    /// <summary>Asks the update server for the channel's newest version; any other than the installed one is newer.</summary>
    public async Task CheckUpdate()
    {
        SetBusy(true);
        try
        {
            // Trim drops surrounding whitespace such as a trailing newline, so the text compares
            // equal to InstalledVersion.
            var version = (await Http.GetStringAsync(ChannelUrl + "version.txt")).Trim();
            // Any text other than the installed version counts as an update, whatever its order;
            // for example, installed 1.2 with 1.1 on the channel offers 1.1.
            _newVersion = version == Host.Settings.InstalledVersion ? null : version;
            UpdateStatus = _newVersion == null ? Text("SETTINGS_UPDATE_CURRENT") : string.Format(Text("SETTINGS_UPDATE_AVAILABLE"), version);
        }
        catch (HttpRequestException)
        {
            // Only HTTP failures are caught here, and the busy flag is cleared after either
            // branch.
            UpdateStatus = Text("SETTINGS_UPDATE_UNREACHABLE");
        }
        SetBusy(false);
    }

    /// <summary>Stops the server, installs the channel's data package and starts the server again.</summary>
    public async Task DownloadUpdate()
    {
        SetBusy(true);
        // The Updating state hides the started panel on the status page and turns off certificate
        // reissue until Start sets a new state.
        Host.Stop(ServerState.Updating);
        try
        {
            var package = await Http.GetByteArrayAsync(ChannelUrl + "update.zip");
            // The old folder is removed first because extracting fails when a file to be written
            // already exists.
            if (Directory.Exists(Host.DataPackagePath))
            {
                Directory.Delete(Host.DataPackagePath, true);
            }
            ZipFile.ExtractToDirectory(new MemoryStream(package), Host.DataPackagePath);
            // Reached only after the extraction has finished, while _newVersion still holds the
            // checked version.
            Save(() => Host.Settings.InstalledVersion = _newVersion);
            UpdateStatus = string.Format(Text("SETTINGS_UPDATE_INSTALLED"), _newVersion);
            _newVersion = null;
        }
        catch (HttpRequestException)
        {
            // A failed download leaves the old package in place, since deletion comes after it.
            UpdateStatus = Text("SETTINGS_UPDATE_FAILED");
        }
        // Runs after success or an HTTP failure; Start itself leaves the server Stopped if the
        // port is in use.
        Host.Start();
        SetBusy(false);
    }

    public void ReissueCert() => Host.ReissueCertificate();

    private static string LanguageName(string language) => ServerHost.LoadStrings(language)["LANGUAGE_NAME"];

    /// <summary>
    /// Every settings change goes through here: apply it, then rewrite settings.json.
    /// </summary>
    private void Save(Action change)
    {
        change();
        Host.Settings.Save();
    }

    private void SetBusy(bool busy)
    {
        _busy = busy;
        // Both Allow properties depend on _busy, so both are raised.
        Raise(nameof(AllowCheckUpdate), nameof(AllowDownloadUpdate));
    }
}
