using Avalonia.Controls;

namespace Quabevex.PrivateServer.GUI.Controls;

/// <summary>
/// A toggle button of the navigation column; as a RadioButton only one of its siblings is
/// checked at a time. Its look comes from NavigationButtonStyles.
/// </summary>
public class NavigationButton : RadioButton
{
}
