using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Quabevex.PrivateServer.GUI.Views;

/// <summary>The navigation column and the page of its checked button.</summary>
public class MainWindow : Window
{
    public MainWindow()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
