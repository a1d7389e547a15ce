/*
 * Formats a DateTime as its short date, a space and its short time, using the current culture and
 * ignoring culture and destinationType.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace LibTools
{
	public class RuleRunDateConverter : DateTimeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			DateTime dateTime = (DateTime)value;
			return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
		}
	}
}
