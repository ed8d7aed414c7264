/*
 * Avalonia user control whose constructor loads its paired XAML markup to build its content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Quabevex.PrivateServer.GUI.Views;

public class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }


    /// <summary>
    /// Passing false skips loading the markup, leaving the control empty.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
