/*
 * Shows an enum value as text through the shared EnumHelper, and can be written inline in XAML
 * because ProvideValue hands back the converter itself.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalvaRel.Converters
{
    public class EnumDescriptionConverter : MarkupExtension, IValueConverter
    {
        public object VisibleValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of a non-enum type throws InvalidCastException at the cast; the text itself
            // comes from EnumHelper.GetEnumDescription.
            return global::Utilities.Enums.EnumHelper.GetEnumDescription((Enum)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always gives an empty string, so no enum is recovered from the text.
            return string.Empty;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
