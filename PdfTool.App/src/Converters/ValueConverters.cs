/*
 * Holds WPF binding converters that turn booleans, enum values and strings into the flags,
 * visibilities and labels that XAML bindings need. Each is stateless, and the ones with no
 * sensible reverse throw NotSupportedException from ConvertBack.
 */
using System.Windows;
using System.Windows.Data;

namespace PdfTool.App.Converters;

[ValueConversion(typeof(bool), typeof(bool))]
public sealed class InverseBooleanConverter : IValueConverter
{
    /// <summary>
    /// Anything that is not a bool passes through unchanged rather than failing the binding.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is bool b ? !b : value;

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is bool b ? !b : value;
}

/// <summary>null or empty string -> Collapsed.</summary>
public sealed class NullToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Both null and the empty string count as nothing, so a cleared message hides its element just
    /// as a missing one does.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is null or "" ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Two-way convert for toggle buttons that select a value (enum) — parameter is the value.</summary>
public sealed class EnumEqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The null check comes first, so an unset source never matches, even when the parameter is
        // also null.
        var eq = value is not null && value.Equals(parameter);
        // When the target is Visibility, a match gives Visible and anything else gives Collapsed;
        // for any other target type the plain bool is returned.
        return targetType == typeof(Visibility) ? eq ? Visibility.Visible : Visibility.Collapsed : eq;
    }

    /// <summary>
    /// Only a checked control writes its parameter back; unchecking returns Binding.DoNothing, so
    /// the source keeps whichever value another control selected.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is true ? parameter : Binding.DoNothing;
}

/// <summary>true -> Collapsed, false -> Visible.</summary>
public sealed class InverseBooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is true ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>An enum value -> its label, the `Enum_{Type}_{Value}` key of the current language.</summary>
public sealed class EnumTextConverter : IValueConverter
{
    /// <summary>
    /// The key is built from the enum's type name and the value's ToString, so a value X of type T
    /// looks up "Enum_T_X"; a non-enum value gives an empty string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        value is Enum e ? Localization.Loc.Service[$"Enum_{e.GetType().Name}_{e}"] : "";

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}
