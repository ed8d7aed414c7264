/*
 * Backs the help page as a stack of pages over a root list of topics. Each topic's title and text
 * are looked up in the interface strings at construction. Opening a topic pushes a wrapping
 * TextBlock, and popping returns to the page below. Every push and pop raises IsRootPage and
 * CurrentPage together, so the view can swap between the list and the top page.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;

namespace Quabevex.PrivateServer.GUI.ViewModels;

/// <summary>A help topic; opening it pushes its page, its text wrapped.</summary>
public record HelpTopic(string Title, string Text, HelpViewModel Help)
{
    public void Open() => Help.PushPage(new TextBlock { Text = Text, TextWrapping = TextWrapping.Wrap });
}

public class HelpViewModel : ViewModelBase
{
    /// <summary>
    /// When empty, the topic list is the page shown; PopPage on an empty stack throws
    /// InvalidOperationException.
    /// </summary>
    private readonly Stack<object> _pages = new();

    public HelpViewModel(ServerHost host)
        : base(host)
    {
        // Keys are built by suffix, so HELP_CONNECT gives HELP_CONNECT_TITLE and
        // HELP_CONNECT_TEXT; a key that is missing from the strings throws.
        HelpTopics = new[] { "HELP_CONNECT", "HELP_CERTIFICATE" }
            .Select(topic => new HelpTopic(Text(topic + "_TITLE"), Text(topic + "_TEXT"), this))
            .ToList();
    }

    /// <summary>
    /// Text() with no argument looks up PS_HELP_BACK_BUTTON, the property's own name.
    /// </summary>
    public string PS_HELP_BACK_BUTTON => Text();
    public IReadOnlyList<HelpTopic> HelpTopics { get; }
    public bool IsRootPage => _pages.Count == 0;
    public object? CurrentPage => _pages.TryPeek(out var page) ? page : null;

    public void PushPage(object page)
    {
        _pages.Push(page);
        Raise(nameof(IsRootPage), nameof(CurrentPage));
    }

    public void PopPage()
    {
        _pages.Pop();
        Raise(nameof(IsRootPage), nameof(CurrentPage));
    }
}
