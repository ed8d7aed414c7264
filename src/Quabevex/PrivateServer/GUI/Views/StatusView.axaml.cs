/*
 * Avalonia user control whose constructor loads its XAML markup to build the view.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Quabevex.PrivateServer.GUI.Views
{
    public class StatusView : UserControl
    {
        public StatusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With false, no markup loads and the control stays empty.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
