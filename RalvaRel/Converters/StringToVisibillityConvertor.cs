/*
 * WPF value converter, also usable as a XAML markup extension, that shows an element only when the
 * bound value's text matches VisibleValue, ignoring case.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalvaRel.Converters
{
    public class StringToVisibillityConvertor : MarkupExtension, IValueConverter
    {
        public object VisibleValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both texts are upper-cased with the invariant culture, so "Source" matches "SOURCE";
            // any mismatch gives Collapsed.
            return (value.ToString().ToUpperInvariant() == VisibleValue.ToString().ToUpperInvariant())
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
