/*
 * Accepts text of the form lower-upper, such as 3-7, when both parts are integers and upper is not
 * below lower; splitValues also parses such text for callers.
 */
using System;

namespace melsatix.ui.dlg
{
	/// <summary>
	/// Checks whether a string is a range in the form lower-upper
	/// </summary>
	public class RangeDlgElement : IntStringValidator
	{
		protected int lower;
		protected int upper;

		public static void splitValues(string str, ref int lower, ref int upper)
		{
			string[] parts = str.Split(new char[] { '-' });
			lower = Convert.ToInt32(parts[0].Trim());
			upper = Convert.ToInt32(parts[1].Trim());
		}

		private void splitValues(string str)
		{
			splitValues(str, ref lower, ref upper);
		}

		/// <summary>
		/// errMsg starts as the format message, so text that won't split into two integers, such as
		/// 7 or -3-7, reports it; 5-5 is valid.
		/// </summary>
		public override bool isValid(object o, object outerObj, ref string errMsg)
		{
			bool valid = false;
			errMsg = "must be in format: xx-yy";
			try
			{
				lower = -1;
				upper = -2;
				this.splitValues(o.ToString());
				if (upper < lower)
					errMsg = "lower bound must be lesser than upper bound";
				else
					valid = true;
			}
			catch(Exception) {}
			return valid;
		}
	}
}
