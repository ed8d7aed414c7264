/*
 * Shows the main window over a started program and checks the navigation buttons. It checks their
 * captions, their padding, and the presenter name that the template registers. It then checks that
 * only the checked button shows its indicator bar and that only its page is visible. After the
 * second button is checked, both the indicator and the visible page must move to it.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Quabevex.PrivateServer.GUI.Controls;
using Quabevex.PrivateServer.GUI.Views;
using Xunit;

namespace Quabevex.PrivateServer.Tests;

public class NavigationTests : ProgramTest
{
    [AvaloniaFact]
    public void CheckedButtonShowsItsPageAndIndicator()
    {
        var window = new MainWindow { DataContext = StartProgram() };
        window.Show();
        var buttons = window.GetVisualDescendants().OfType<NavigationButton>().ToList();
        // Each button's template holds exactly one Rectangle, the indicator, and Single fails
        // otherwise.
        bool IndicatorVisible(NavigationButton button) => button.GetVisualDescendants().OfType<Rectangle>().Single().IsVisible;

        Assert.Equal(new[] { "Status", "Settings", "Help" }, buttons.Select(b => b.Content));
        Assert.Equal(new Thickness(13, 5, 8, 6), buttons[0].Padding);
        Assert.Equal("PART_ContentPresenter", buttons[0].Presenter!.Name);
        Assert.Equal(new[] { true, false, false }, buttons.Select(IndicatorVisible));
        Assert.True(window.GetVisualDescendants().OfType<StatusView>().Single().IsVisible);

        // As radio buttons in one group, checking this one unchecks the first.
        buttons[1].IsChecked = true;

        Assert.Equal(new[] { false, true, false }, buttons.Select(IndicatorVisible));
        Assert.False(window.GetVisualDescendants().OfType<StatusView>().Single().IsVisible);
        Assert.True(window.GetVisualDescendants().OfType<SettingsView>().Single().IsVisible);
        window.Close();
    }
}
