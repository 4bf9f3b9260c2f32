using System.Windows.Data;
using System.Windows.Markup;

namespace PdfTool.App.Localization;

/// <summary>Facade the `{loc:Tr}` markup reads from.</summary>
public static class Loc
{
    /// <summary>
    /// TrExtension captures this instance when the XAML loads, so a replacement must be assigned
    /// before any localized markup is loaded.
    /// </summary>
    public static ILocalizationService Service { get; set; } = new LocalizationService(null);
}

/// <summary>
/// `{loc:Tr Home_Title}` — a one-way binding on the current localizer's indexer.
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public sealed class TrExtension : MarkupExtension
{
    [ConstructorArgument("key")]
    public string Key { get; set; } = "";

    public TrExtension() { }

    public TrExtension(string key) => Key = key;

    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new Binding($"[{Key}]") { Source = Loc.Service, Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);
}
