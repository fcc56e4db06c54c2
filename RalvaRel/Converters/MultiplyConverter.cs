/*
 * Multiplies every double among a multi-binding's values and returns the product as a double.
 */
#nullable enable

using System;
using System.Globalization;
using System.Windows.Data;

namespace RalvaRel.Converters
{
    public class MultiplyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type TargetType, object? parameter, CultureInfo culture)
        {
            // Starting at 1 means an empty list, or one with no doubles, returns 1.
            double retVal = 1;
            for (int i = 0; i < values.Length; i++)
            {
                // Entries of other types, including ints and DependencyProperty.UnsetValue, are
                // skipped rather than cast, so [2.0, UnsetValue, 3.5] yields 7.0.
                if (values[i] is double d)
                {
                    retVal *= d;
                }
            }

            return retVal;
        }

        public object[] ConvertBack(object value, Type[] TargetTypes, object? parameter, CultureInfo culture)
        {
            // Every reverse conversion throws, so bindings using this converter must not write
            // back.
            throw new Exception("Not implemented");
        }
    }
}
