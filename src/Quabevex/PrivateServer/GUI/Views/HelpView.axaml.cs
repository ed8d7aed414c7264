/*
 * Avalonia user control whose constructor loads the layout declared in its paired markup file.
 */
using Avalonia.Controls;

namespace Quabevex.PrivateServer.GUI.Views;

public partial class HelpView : UserControl
{
    public HelpView()
    {
        InitializeComponent();
    }
}
