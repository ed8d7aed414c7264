/*
 * Shows the help view of a started program in a window and opens the second topic through its
 * button's command. It then checks that the topic list is hidden and that the topic's text is
 * visible. Finally it runs the only visible button, the back button, and checks that the list
 * returns.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Quabevex.PrivateServer.GUI.Views;
using Xunit;

namespace Quabevex.PrivateServer.Tests;

public class HelpTests : ProgramTest
{
    [AvaloniaFact]
    public void TopicOpensItsPageAndBackReturns()
    {
        var help = StartProgram().Help;
        var view = new HelpView { DataContext = help };
        var window = new Window { Content = view };
        window.Show();
        // The first ScrollViewer is taken as the topic list, and its buttons are the topics in
        // order.
        var list = view.GetVisualDescendants().OfType<ScrollViewer>().First();
        var topics = list.GetVisualDescendants().OfType<Button>().ToList();

        topics[1].Command!.Execute(null);
        // Lays out the pushed page so that its TextBlock is in the visual tree before the tree is
        // searched.
        view.UpdateLayout();

        Assert.False(list.IsVisible);
        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), text => text.Text == help.HelpTopics[1].Text && text.IsEffectivelyVisible);

        // With the list hidden, the back button is the only effectively visible button, and Single
        // fails if there is any other.
        view.GetVisualDescendants().OfType<Button>().Single(button => button.IsEffectivelyVisible).Command!.Execute(null);

        Assert.True(list.IsVisible);
        window.Close();
    }
}
