/*
 * Builds, in code, a NavigationButton's control template: a Panel holding the content presenter
 * and a 3-wide rectangle on the left edge. Each listed presenter property is tied by a
 * TemplateBinding to the same property of the templated button. The presenter is then registered
 * under its name in the name scope that the service provider supplies. The rectangle's fill comes
 * from a dynamic resource, so it follows changes to that resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace CompiledAvaloniaXaml;

internal partial class NavigationButtonStyles
{
    private static class NavigationButtonTemplate
    {
        /// <summary>
        /// Builds one NavigationButton's template: the content presenter, and the indicator bar
        /// that the styles show only while the button is checked.
        /// </summary>
        public static object Build(IServiceProvider serviceProvider)
        {
            // ContentControl takes a presenter named PART_ContentPresenter as its Presenter, and
            // NavigationTests checks this name.
            var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
            // Each pair is (presenter property, button property), so a style that changes, for
            // example, the button's Padding reaches the presenter.
            foreach (var (target, source) in new (AvaloniaProperty, AvaloniaProperty)[]
            {
                (ContentPresenter.BackgroundProperty, TemplatedControl.BackgroundProperty),
                (ContentPresenter.BorderBrushProperty, TemplatedControl.BorderBrushProperty),
                (ContentPresenter.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty),
                (ContentPresenter.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty),
                (ContentPresenter.PaddingProperty, TemplatedControl.PaddingProperty),
                (ContentPresenter.ContentProperty, ContentControl.ContentProperty),
                (ContentPresenter.ContentTemplateProperty, ContentControl.ContentTemplateProperty),
                (ContentPresenter.HorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty),
                (ContentPresenter.VerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty),
            })
            {
                // A TemplateBinding flows one way, from the templated button to the presenter, and
                // keeps the presenter in step for the button's lifetime.
                presenter.Bind(target, new TemplateBinding(source));
            }
            ((INameScope)serviceProvider.GetService(typeof(INameScope))!).Register(presenter.Name, presenter);

            // With only the width and the left alignment set, the rectangle keeps its default
            // vertical stretch and draws as a full-height bar at the left edge.
            var indicator = new Rectangle { Width = 3, HorizontalAlignment = HorizontalAlignment.Left };
            indicator.Bind(Shape.FillProperty, new DynamicResourceExtension("SystemControlHighlightAccentBrush"));
            // Children draw in order, so the indicator is painted over the presenter.
            return new Panel { Children = { presenter, indicator } };
        }
    }
}
