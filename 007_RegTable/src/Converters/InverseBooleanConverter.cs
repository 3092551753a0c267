/*
 * A binding converter that negates a Boolean in both directions, so a control can bind to the
 * opposite of a bool property; strings that parse as bool are also accepted.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RegTable.Converters
{
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return InverseBoolean(value, targetType);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return InverseBoolean(value, targetType);
		}

		private static object InverseBoolean(object value, Type targetType)
		{
			if (value.GetType() == typeof(string))
			{
				// A parsable string such as "True" returns false at once, skipping the targetType
				// check; an unparsable string falls through and throws below.
				if (bool.TryParse((string)value, out bool boolResult))
					return !boolResult;
			}

			if (value.GetType() != typeof(bool)) throw new InvalidOperationException("The source value type must be Boolean.");
			if ((targetType != typeof(bool)) && (targetType != typeof(bool?))) throw new InvalidOperationException("The targetType must be Boolean.");

			return !(bool)value;
		}
	}
}
