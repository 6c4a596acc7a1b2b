/*
 * Value converters for WPF bindings. One maps an enum value to a radio button's checked state and
 * back. One turns a bool into a status glyph. One turns an integer size into 100 or 0, depending
 * on whether it fits the disc capacity named by the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PhotoSelector
{
	[ValueConversion(typeof(InitialDirectoryEnum), typeof(bool))]
	public class EnumToBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			if (value == null || parameter == null) return false;
			// Equals compares the bound value with the parameter, so the parameter must be of the
			// enum type itself for a match; a string parameter never equals a boxed enum.
			return value.Equals(parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			// Unchecking a radio button writes nothing, so the button checked instead keeps its
			// value; checking returns the parameter as the selected value.
			if (value == null || value.Equals(false)) return Binding.DoNothing;
			return parameter;
		}
	}

	[ValueConversion(typeof(bool), typeof(string))]
	public class StatusConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool)
				return ((bool)value) ? ">" : "||";
			// Any value that is not a bool, null included, throws.
			throw new NotImplementedException();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	[ValueConversion(typeof(int), typeof(int))]
	public class SizeToEnabledConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int v = (int)value;
			// Limits use <=, so for CD a value of 700 still gives 100 and 701 gives 0. An unknown
			// or null parameter always yields 100.
			switch ((string)parameter) {
				case "CD": return v <= 700 ? 100 : 0;
				case "DVD": return v <= 4300 ? 100 : 0;
				case "DVD_DL": return v <= 8300 ? 100 : 0;
				case "BD": return v <= 25000 ? 100 : 0;
				case "BD_DL": return v <= 50000 ? 100 : 0;
				default: return 100;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
