/*
 * Builds the NavigationButton style sheet in code by filling a Styles collection with a padding
 * resource, one base style for every NavigationButton, and a series of state styles keyed on
 * pseudo-classes. A XamlIlContext keeps a stack of the objects being filled. Each nested object is
 * pushed before its properties are set and popped afterward, so markup extensions such as
 * DynamicResourceExtension resolve against the right parent. The local helpers capture that
 * context, so they rely on the stack being balanced when they are called. The name scope is
 * attached and completed only after every style has been added.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;
using Quabevex.PrivateServer.GUI.Controls;

namespace CompiledAvaloniaXaml;

[EditorBrowsable(EditorBrowsableState.Never)]
internal partial class NavigationButtonStyles
{
    public static void PopulateStyles(IServiceProvider serviceProvider, Styles styles)
    {
        // The context carries the service provider and the source URI that markup extensions and
        // converters receive through ProvideValue and ConvertFrom.
        var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { ServiceSingletons.Singleton }, "avares://Jinchoge/Styles/NavigationButton.axaml");
        context.RootObject = styles;
        context.IntermediateRoot = styles;

        // Returns a new selector on each call, so the Class and Template chains built on it for
        // each style share no state.
        Selector NavigationButtonSelector() => Selectors.OfType(null, typeof(NavigationButton));

        // Pushing the setter first lets the DynamicResourceExtension see the setter as its parent.
        // The value it provides is a resource lookup rather than a fixed value, so the setter
        // follows later changes to that resource.
        Setter DynamicResourceSetter(AvaloniaProperty property, string resourceKey)
        {
            var setter = new Setter();
            context.PushParent(setter);
            setter.Property = property;
            setter.Value = new DynamicResourceExtension(resourceKey).ProvideValue(context);
            context.PopParent();
            return setter;
        }

        // Targets the ContentPresenter named PART_ContentPresenter inside the owner's template.
        // For example, an owner of NavigationButton:pointerover gives NavigationButton:pointerover
        // /template/ ContentPresenter#PART_ContentPresenter. The style is pushed before its
        // setters are built, so each setter nests under it.
        Style PresenterStyle(Selector owner, params (AvaloniaProperty Property, string ResourceKey)[] setters)
        {
            var style = new Style();
            context.PushParent(style);
            style.Selector = owner.Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter");
            foreach (var (property, resourceKey) in setters)
            {
                style.Setters.Add(DynamicResourceSetter(property, resourceKey));
            }
            context.PopParent();
            return style;
        }

        // Stays pushed for all the styles below and is popped only after the last one is added.
        context.PushParent(styles);

        // The padding is 13 on the left, 5 on the top, 8 on the right and 6 on the bottom. The
        // base style reads it back through the ButtonPadding dynamic resource.
        styles.Resources.Add("ButtonPadding", new Thickness(13d, 5d, 8d, 6d));

        var buttonStyle = new Style();
        context.PushParent(buttonStyle);
        buttonStyle.Selector = NavigationButtonSelector();

        var backgroundSetter = new Setter();
        context.PushParent(backgroundSetter);
        backgroundSetter.Property = TemplatedControl.BackgroundProperty;
        // The base background is transparent, and the state styles below paint backgrounds only on
        // the content presenter.
        backgroundSetter.Value = (IBrush)new BrushConverter().ConvertFrom(context, CultureInfo.InvariantCulture, "Transparent");
        context.PopParent();
        buttonStyle.Setters.Add(backgroundSetter);

        buttonStyle.Setters.Add(DynamicResourceSetter(TemplatedControl.ForegroundProperty, "ToggleButtonForeground"));
        buttonStyle.Setters.Add(DynamicResourceSetter(TemplatedControl.BorderBrushProperty, "ToggleButtonBorderBrush"));
        buttonStyle.Setters.Add(DynamicResourceSetter(TemplatedControl.BorderThicknessProperty, "ToggleButtonBorderThemeThickness"));
        buttonStyle.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0d, 0d, 0d, 0d)));
        buttonStyle.Setters.Add(DynamicResourceSetter(TemplatedControl.PaddingProperty, "ButtonPadding"));
        buttonStyle.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        buttonStyle.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        buttonStyle.Setters.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.Normal));
        buttonStyle.Setters.Add(DynamicResourceSetter(TemplatedControl.FontSizeProperty, "ControlContentThemeFontSize"));
        // Keeps the toggle two-state, so it only moves between checked and unchecked.
        buttonStyle.Setters.Add(new Setter(ToggleButton.IsThreeStateProperty, false));

        var templateSetter = new Setter();
        context.PushParent(templateSetter);
        templateSetter.Property = TemplatedControl.TemplateProperty;
        var template = new ControlTemplate();
        // The template is pushed so the deferred factory is created while the template is the
        // current parent.
        context.PushParent(template);
        // The template tree is built lazily through NavigationButtonTemplate, so each button gets
        // its own instance when it is templated.
        template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(NavigationButtonTemplate.Build, context);
        context.PopParent();
        templateSetter.Value = template;
        context.PopParent();
        buttonStyle.Setters.Add(templateSetter);

        context.PopParent();
        styles.Add(buttonStyle);

        styles.Add(PresenterStyle(NavigationButtonSelector(),
            (ContentPresenter.CornerRadiusProperty, "ControlCornerRadius")));

        // Hides every Rectangle in the button's template by default.
        var hiddenIndicatorStyle = new Style
        {
            Selector = NavigationButtonSelector().Template().OfType(typeof(Rectangle)),
        };
        hiddenIndicatorStyle.Setters.Add(new Setter(Visual.IsVisibleProperty, false));
        styles.Add(hiddenIndicatorStyle);

        // Pointer-over, pressed, disabled and checked each restyle only the presenter. Disabled
        // and checked set no background, so they keep whatever background applies otherwise.
        styles.Add(PresenterStyle(NavigationButtonSelector().Class(":pointerover"),
            (ContentPresenter.BackgroundProperty, "ToggleButtonBackgroundPointerOver"),
            (ContentPresenter.BorderBrushProperty, "ToggleButtonBorderBrushPointerOver"),
            (TextBlock.ForegroundProperty, "ToggleButtonForegroundPointerOver")));

        styles.Add(PresenterStyle(NavigationButtonSelector().Class(":pressed"),
            (ContentPresenter.BackgroundProperty, "ToggleButtonBackgroundPressed"),
            (ContentPresenter.BorderBrushProperty, "ToggleButtonBorderBrushPressed"),
            (TextBlock.ForegroundProperty, "ToggleButtonForegroundPressed")));

        styles.Add(PresenterStyle(NavigationButtonSelector().Class(":disabled"),
            (ContentPresenter.BorderBrushProperty, "ToggleButtonBorderBrushDisabled"),
            (TextBlock.ForegroundProperty, "ToggleButtonForegroundDisabled")));

        styles.Add(PresenterStyle(NavigationButtonSelector().Class(":checked"),
            (ContentPresenter.BorderBrushProperty, "ToggleButtonBorderBrushChecked"),
            (TextBlock.ForegroundProperty, "ToggleButtonForegroundChecked")));

        // Added after the hiding style, so checked buttons show the Rectangle while unchecked ones
        // keep it hidden.
        var checkedIndicatorStyle = new Style
        {
            Selector = NavigationButtonSelector().Class(":checked").Template().OfType(typeof(Rectangle)),
        };
        checkedIndicatorStyle.Setters.Add(new Setter(Visual.IsVisibleProperty, true));
        styles.Add(checkedIndicatorStyle);

        // A checked button under the pointer reuses the unchecked pointer-over resource keys, so
        // it looks the same as an unchecked one under the pointer. Being added after the plain
        // checked style, it takes precedence over it.
        styles.Add(PresenterStyle(NavigationButtonSelector().Class(":checked").Class(":pointerover"),
            (ContentPresenter.BackgroundProperty, "ToggleButtonBackgroundPointerOver"),
            (ContentPresenter.BorderBrushProperty, "ToggleButtonBorderBrushPointerOver"),
            (TextBlock.ForegroundProperty, "ToggleButtonForegroundPointerOver")));

        styles.Add(PresenterStyle(NavigationButtonSelector().Class(":checked").Class(":pressed"),
            (ContentPresenter.BackgroundProperty, "ToggleButtonBackgroundCheckedPressed"),
            (ContentPresenter.BorderBrushProperty, "ToggleButtonBorderBrushCheckedPressed"),
            (TextBlock.ForegroundProperty, "ToggleButtonForegroundCheckedPressed")));

        styles.Add(PresenterStyle(NavigationButtonSelector().Class(":checked").Class(":disabled"),
            (ContentPresenter.BorderBrushProperty, "ToggleButtonBorderBrushCheckedDisabled"),
            (TextBlock.ForegroundProperty, "ToggleButtonForegroundCheckedDisabled")));

        context.PopParent();

        // The cast through object is needed because Styles may not be a StyledElement, in which
        // case no name scope is attached. Complete still runs either way.
        if ((object)styles is StyledElement styledElement)
        {
            NameScope.SetNameScope(styledElement, context.AvaloniaNameScope);
        }
        context.AvaloniaNameScope.Complete();
    }
}
