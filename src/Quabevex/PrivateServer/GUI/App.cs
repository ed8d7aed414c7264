/*
 * Sets up the application with the dark theme variant, the Fluent theme, and then a Styles
 * collection filled by NavigationButtonStyles. Once the framework is ready, a desktop lifetime
 * gets a main window whose view model starts the server over the default data folder.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using CompiledAvaloniaXaml;
using Quabevex.PrivateServer.GUI.ViewModels;
using Quabevex.PrivateServer.GUI.Views;

namespace Quabevex.PrivateServer.GUI;

public class App : Application
{
    public override void Initialize()
    {
        RequestedThemeVariant = ThemeVariant.Dark;
        Styles.Add(new FluentTheme());
        var navigationButtonStyles = new Styles();
        NavigationButtonStyles.PopulateStyles(null!, navigationButtonStyles);
        Styles.Add(navigationButtonStyles);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Under any other lifetime, no window or view model is created here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow { DataContext = new MainWindowViewModel(Settings.DefaultDataFolder) };
        }
        base.OnFrameworkInitializationCompleted();
    }
}
