using System;

namespace melsatix.ui.dlg
{
	/// <summary>
	/// Checks whether a string is a valid int
	/// </summary>
	public class IntStringValidator : IDlgElemValidator
	{
		public virtual bool isValid(object str, object outerObj, ref string errMsg)
		{
			// Leading and trailing blanks are ignored; null input throws outside the try, since
			// ToString is called on it.
			try
			{
				int dummy = Convert.ToInt32(str.ToString().Trim());
			}
			catch(Exception)
			{
				errMsg = "must be an integer number";
				return false;
			}
			return true;
		}
	}
}
