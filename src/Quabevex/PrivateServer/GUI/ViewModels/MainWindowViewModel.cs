/*
 * Creates one ServerHost over the data folder and hands it to the three page view models before
 * starting the server. The status and settings view models subscribe to StateChanged in their
 * constructors, so they hear the first state that Start sets. When auto-update is on, an update
 * check is started without being awaited.
 */
namespace Quabevex.PrivateServer.GUI.ViewModels;

/// <summary>Joins the program's parts over one data folder, and starts the server.</summary>
public class MainWindowViewModel : ViewModelBase
{
    public MainWindowViewModel(string dataFolder)
        : base(new ServerHost(dataFolder))
    {
        Status = new StatusViewModel(Host);
        Settings = new SettingsViewModel(Host);
        Help = new HelpViewModel(Host);
        Host.Start();
        if (Host.Settings.AutoCheckUpdate)
        {
            // The constructor returns while the request is in flight, and the result later appears
            // in Settings.UpdateStatus.
            _ = Settings.CheckUpdate();
        }
    }

    public StatusViewModel Status { get; }
    public SettingsViewModel Settings { get; }
    public HelpViewModel Help { get; }

    public string WINDOW_TITLE => Text();
    public string NAV_STATUS => Text();
    public string NAV_SETTINGS => Text();
    public string NAV_HELP => Text();
}
