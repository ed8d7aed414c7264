/*
 * Supplies the service context that compiled styles and their markup extensions are built with. A
 * Context keeps a stack of the objects under construction, which must be pushed and popped in
 * pairs. The current target object is the top of that stack, and a target property exists only
 * when that top object is a Setter. Service requests are answered in a fixed order: the context's
 * own name scope, then the context itself for any interface it implements, then the first matching
 * static provider, then the parent provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

[EditorBrowsable(EditorBrowsableState.Never)]
internal static class XamlIlContext
{
    /// <summary>
    /// The markup context that compiled styles are built with: markup extensions and converters
    /// ask it for the parent stack, the value target, the root object, the base URI and the name
    /// scope.
    /// </summary>
    internal class Context<TTarget> : ITypeDescriptorContext, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget, IRootObjectProvider, IUriContext
    {
        /// <summary>
        /// Asked last, only when none of the earlier lookups answers; when it is null, GetService
        /// returns null for such types.
        /// </summary>
        private readonly IServiceProvider? _parentServiceProvider;
        /// <summary>
        /// Searched in array order, and the first element that is an instance of the requested type
        /// wins.
        /// </summary>
        private readonly object[] _staticProviders;
        /// <summary>
        /// The innermost parent is at the end; TargetObject and PopParent throw when the list is
        /// empty.
        /// </summary>
        private readonly List<object> _parents = new();

        public Context(IServiceProvider? parentServiceProvider, object[] staticProviders, string baseUri)
        {
            _parentServiceProvider = parentServiceProvider;
            _staticProviders = staticProviders;
            // new Uri throws UriFormatException when baseUri is not an absolute URI.
            BaseUri = new Uri(baseUri);
        }

        public TTarget? RootObject { get; set; }
        public object? IntermediateRoot { get; set; }
        /// <summary>
        /// Each context owns a fresh name scope, which GetService hands out before any other
        /// provider is asked.
        /// </summary>
        public INameScope AvaloniaNameScope { get; } = new NameScope();
        public Uri BaseUri { get; set; }

        public void PushParent(object parent) => _parents.Add(parent);
        public void PopParent() => _parents.RemoveAt(_parents.Count - 1);

        // Innermost parent first.
        public IEnumerable<object> Parents => Enumerable.Reverse(_parents);
        /// <summary>
        /// The most recently pushed parent.
        /// </summary>
        public object TargetObject => _parents[^1];
        /// <summary>
        /// Null unless the top parent is a Setter.
        /// </summary>
        public object TargetProperty => (TargetObject as Setter)?.Property!;
        object IRootObjectProvider.RootObject => RootObject!;
        object IRootObjectProvider.IntermediateRootObject => IntermediateRoot!;

        /// <summary>
        /// These ITypeDescriptorContext members report no container or descriptor; component
        /// changes are refused with false and otherwise ignored.
        /// </summary>
        public IContainer? Container => null;
        public object? Instance => TargetObject;
        public PropertyDescriptor? PropertyDescriptor => null;
        public bool OnComponentChanging() => false;
        public void OnComponentChanged() { }

        public object? GetService(Type serviceType)
        {
            // Checked first, so the context's own scope answers even when a static or parent
            // provider could also supply one.
            if (serviceType == typeof(INameScope))
                return AvaloniaNameScope;
            // Covers every interface the context implements, such as IRootObjectProvider or
            // IUriContext, and also a request for object itself.
            if (serviceType.IsInstanceOfType(this))
                return this;
            return _staticProviders.FirstOrDefault(serviceType.IsInstanceOfType) ?? _parentServiceProvider?.GetService(serviceType);
        }
    }
}

/// <summary>The static service provider handed to the compiled styles' context.</summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class ServiceSingletons
{
    public static readonly ServiceSingletons Singleton = new();
}
