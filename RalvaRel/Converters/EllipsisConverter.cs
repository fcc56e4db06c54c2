using System;
using System.Globalization;
using System.Windows.Data;

namespace RalvaRel.Converters
{
    /// <summary>
    /// Cuts a text to at most the number of characters given as parameter and marks the cut with
    /// "...": "Backup_Card_0001" with 10 gives "Backup_Car...". A null text gives an empty one.
    /// </summary>
    public class EllipsisConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string ?? string.Empty;
            int maxLength = parameter == null ? int.MaxValue : System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);

            return text.Length > maxLength ? text.Substring(0, maxLength) + "..." : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
