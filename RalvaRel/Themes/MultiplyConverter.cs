/*
 * Multiplies together the double values of a WPF multi-binding, ignoring inputs of any other type.
 */
using System; 
using System.Windows.Data;
using System.Globalization;

namespace RalvaRel.Themes
{
	public class MultiplyConverter:IMultiValueConverter
	{
		public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
		{
			// Starting at 1 means an empty or double-free input gives 1.0. For example, 2.0, a
			// boxed int 3 and 0.5 give 1.0, because the int is skipped.
			double result=1;
			for(int i=0; i<values.Length; i++)
			{
				if(values[i] is double)
				{
					result=result*(double)(values[i]);
				}
			}
			return result;
		}
		public object[] ConvertBack(object value, Type[] TargetTypes, object parameter, CultureInfo culture)
		{
			throw new Exception("Not implemented");
		}

	}
}
