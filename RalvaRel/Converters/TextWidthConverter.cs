/*
 * Measures how wide a value's text would render in the configured font family and size, plus an
 * optional extra amount given as the converter parameter. The value is turned into a string and
 * laid out with FormattedText in normal style and weight. The result is its width as a double.
 */
#nullable enable

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RalvaRel.Converters
{
    public class TextWidthConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty ConverterFontFamilyProperty =
            DependencyProperty.Register("ConverterFontFamily", typeof(FontFamily), typeof(TextWidthConverter));

        public FontFamily ConverterFontFamily
        {
            get { return (FontFamily)GetValue(ConverterFontFamilyProperty); }
            set { SetValue(ConverterFontFamilyProperty, value); }
        }

        public static readonly DependencyProperty ConverterFontSizeProperty =
            DependencyProperty.Register("ConverterFontSize", typeof(int), typeof(TextWidthConverter));

        public int ConverterFontSize
        {
            get { return (int)GetValue(ConverterFontSizeProperty); }
            set { SetValue(ConverterFontSizeProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double buffer = 0;
            if (parameter != null)
            {
                // The parameter goes through Convert.ToInt32. A string such as "10" adds 10, a
                // double is rounded, and a string such as "2.5" throws FormatException.
                buffer = System.Convert.ToInt32(parameter);
            }

            if (value == null)
            {
                // A null value is not measured, so the result is just the buffer, or 0 when there
                // is no parameter.
                return buffer;
            }

            FormattedText formattedText = new FormattedText(
                value.ToString(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(ConverterFontFamily, FontStyles.Normal, FontWeights.Normal,
                    FontStretches.Normal),
                ConverterFontSize,
                Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Ideal);

            // Example: text measuring 42.5 with the parameter "10" returns 52.5.
            return formattedText.Width + buffer;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns an empty string for any input.
            return string.Empty;
        }
    }
}
