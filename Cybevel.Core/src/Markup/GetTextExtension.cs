/*
 * A XAML markup extension that returns the translation of its text from a shared catalog provider.
 * It keeps the target property updated when the catalog changes. Configure must set the static
 * provider before any ProvideValue call outside design mode, because the provider is used with
 * null-forgiving access. The first call records the target object and property and subscribes the
 * extension. Each later catalog update writes the fresh translation into that property.
 */
using NGettext;
using Cybevel.Core.Localization;
using Cybevel.Core.Messages;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Cybevel.Core.Markup;

[MarkupExtensionReturnType(typeof(string))]
public class GetTextExtension : MarkupExtension, IObserver<ICatalog>
{
    private static ICatalogProvider? catalogProvider;

    private readonly string text;
    private DependencyObject? target;
    private DependencyProperty? targetProperty;

    public GetTextExtension(string text)
    {
        this.text = text;
    }

#pragma warning disable CA1821 // Remove empty Finalizers
    /// <summary>
    /// Removes this instance from the provider's observers when it is finalized.
    /// </summary>
    ~GetTextExtension()
#pragma warning restore CA1821 // Remove empty Finalizers
    {
        catalogProvider?.Unsubscribe(this);

        return;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        IProvideValueTarget provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

        // Only the first call records the target and subscribes, and later calls reuse it. In
        // design mode the raw text is returned without subscribing.
        if (target is null)
        {
            target = (DependencyObject)provideValueTarget.TargetObject;
            targetProperty = (DependencyProperty)provideValueTarget.TargetProperty;

            if (DesignerProperties.GetIsInDesignMode(target))
            {
                return text;
            }

            catalogProvider!.Subscribe(this);
        }

        // Requires the provider to already hold a catalog, because CurrentCatalog is null until a
        // culture has been received.
        return catalogProvider!.CurrentCatalog!.GetString(text)!;
    }

    public static void Configure(ICatalogProvider catalogProvider)
    {
        GetTextExtension.catalogProvider = catalogProvider;
    }

    public void Update(ICatalog value)
    {
        // The passed catalog is ignored, and the translation is read from the provider's
        // CurrentCatalog instead.
        target!.SetValue(targetProperty, catalogProvider!.CurrentCatalog!.GetString(text)!);
    }
}
