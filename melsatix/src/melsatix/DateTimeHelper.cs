/*
 * Converts between a DateTime and an integer whose decimal digits read year, month and day,
 * dropping the time of day.
 */
using System;

namespace melsatix
{
	public class DateTimeHelper
	{
		public static int dateTime2IntDate(DateTime dt) 
		{
			return dt.Year * 10000 + dt.Month * 100 + dt.Day;
		}

		public static DateTime intDate2DateTime(int Date) 
		{
			return new DateTime(Date / 10000, (Date / 100) % 100, Date % 100);
		}

	}
}
