/*
 * Shortens text in the middle with "..." so that it fits a given width, measured in the configured
 * font family and size. The binding supplies the text, the available width, an optional flag that
 * returns the text untouched when true, and an optional amount subtracted from the width. Text is
 * measured with FormattedText in normal style and weight. Text that already fits is returned as
 * is; otherwise more characters around the middle are removed until a candidate fits.
 */
#nullable enable

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RalvaRel.Converters
{
    public class EllipsisWidthConverter : DependencyObject, IMultiValueConverter
    {
        public static readonly DependencyProperty ConverterFontFamilyProperty =
            DependencyProperty.Register("ConverterFontFamily", typeof(FontFamily), typeof(EllipsisWidthConverter));

        public FontFamily ConverterFontFamily
        {
            get { return (FontFamily)GetValue(ConverterFontFamilyProperty); }
            set { SetValue(ConverterFontFamilyProperty, value); }
        }

        public static readonly DependencyProperty ConverterFontSizeProperty =
            DependencyProperty.Register("ConverterFontSize", typeof(int), typeof(EllipsisWidthConverter));

        public int ConverterFontSize
        {
            get { return (int)GetValue(ConverterFontSizeProperty); }
            set { SetValue(ConverterFontSizeProperty, value); }
        }

        /// <summary>
        /// values[0] is the text, values[1] the width as a double, values[2] a bool and values[3] a
        /// double to subtract; trailing entries may be left out.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string? text = values[0] as string;
            if (string.IsNullOrEmpty(text)) return text!;
            // A true third value skips all measuring and returns the original text.
            if (values.Length > 2 && (bool)values[2]) return values[0];

            // With no width, an unset width, or a width of zero or less, the final return passes
            // the text through unchanged.
            if (values.Length > 1 && values[1] != DependencyProperty.UnsetValue && (double)values[1] > 0)
            {
                double maxWidth = (double)values[1];

                if (values.Length > 3)
                {
                    // Example: a width of 200 with values[3] of 24 leaves 176 for the text.
                    maxWidth -= (double)values[3];
                }

                FormattedText formatter = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(ConverterFontFamily, FontStyles.Normal, FontWeights.Normal,
                        FontStretches.Normal),
                    ConverterFontSize,
                    Brushes.Black,
                    new NumberSubstitution(),
                    TextFormattingMode.Ideal);

                if (formatter.Width <= maxWidth) return text!;

                // extraWidth counts the characters dropped on each side of the middle. Each
                // candidate keeps text.Length / 2 - extraWidth leading characters and text.Length
                // - text.Length / 2 - extraWidth trailing ones. For a 10-character text,
                // extraWidth 2 keeps the first 3 and last 3 characters around "...".
                int extraWidth = 0;

                // The loop stops at (text.Length - 1) / 2, which is 4 for 10 characters; reaching
                // that limit leaves one character on each side.
                while (extraWidth < (text!.Length - 1) / 2)
                {
                    string shortenedString = text.Substring(0, text.Length / 2 - extraWidth) +
                        "..." +
                        text.Substring(text.Length / 2 + extraWidth,
                            text.Length - text.Length / 2 - extraWidth);

                    FormattedText widthFinder = new FormattedText(
                        shortenedString,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(ConverterFontFamily, FontStyles.Normal, FontWeights.Normal,
                            FontStretches.Normal),
                        ConverterFontSize,
                        Brushes.Black,
                        new NumberSubstitution(),
                        TextFormattingMode.Ideal);

                    if (widthFinder.Width <= maxWidth) break;

                    extraWidth++;
                }

                // Rebuilds the candidate for the final extraWidth. When no candidate fitted, this
                // is the shortest form, which may still be wider than maxWidth.
                return text.Substring(0, text.Length / 2 - extraWidth) + "..." + text.Substring(text.Length / 2 + extraWidth,
                    text.Length - text.Length / 2 - extraWidth);
            }

            return values[0];
        }

        /// <summary>
        /// Returns the displayed string as a single-element array, keeping any ellipsis it
        /// contains.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new string[] { value.ToString() };
        }
    }
}
