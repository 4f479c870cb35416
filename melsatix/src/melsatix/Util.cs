using System;

namespace melsatix
{
	/// <summary>
	/// The library's helpers under melsatix: those of solritec.Util, and parseEnum.
	/// </summary>
	public class Util : solritec.Util
	{
		/// <summary>
		/// Reads back an enum value as written by its ToString(), e.g. "MOVE".
		/// </summary>
		public static object parseEnum(Type t, string str)
		{
			return Enum.Parse(t, str.Trim());
		}
	}
}
