/*
 * A WPF binding converter between a decimal byte string and its two-digit lowercase hex form.
 * Convert turns "10" into "0a" and ConvertBack turns "0a" back into "10". Any text that does not
 * parse as a byte is passed through unchanged instead of failing the binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RegTable.Converters
{
	public class DecStr2HexStrConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only string values are accepted; any other source type throws before conversion is
			// attempted.
			if (value.GetType() != typeof(String)) throw new InvalidOperationException("The source value type must be String.");
			if ((targetType != typeof(String)) && (targetType != typeof(String))) throw new InvalidOperationException("The targetType must be String.");
			string res;
			try
			{
				// Values outside 0 to 255, such as "256", overflow and land in the catch, so the
				// original text is returned.
				res = System.Convert.ToByte((String)value).ToString("x2");
			}
			catch (Exception )
			{
				res = (String)value;
			}
			return res;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value.GetType() != typeof(String)) throw new InvalidOperationException("The source value type must be String.");
			if ((targetType != typeof(String)) && (targetType != typeof(String))) throw new InvalidOperationException("The targetType must be String.");
			string res;
			try
			{
				// The text is parsed as base 16, so "ff" becomes "255" and "zz" comes back as
				// "zz".
				res = System.Convert.ToByte(((string)value), 16).ToString();
			}
			catch (Exception )
			{
				res = (String)value;
			}
			return res;
		}
	}
}
