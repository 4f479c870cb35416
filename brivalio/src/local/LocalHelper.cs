using brivalio.engine;

namespace brivalio.local
{
	/// <summary>
	/// Localization helpers for color names and move notation.
	/// </summary>
	public class LocalHelper
	{

		/// <summary>
		/// text representation for color side
		/// </summary>
		/// <param name="ce"></param>
		/// <returns></returns>
		public static string getColorName (ColorEnum ce)
		{
			// The English and German names are combined in one string, split on the § marker.
			return (ce == ColorEnum.WHITE ? loc.L.format ("White§de:Weiß") : loc.L.format ("Black§de:Schwarz"));
		}

		/// <summary>
		/// Maps English piece letters to German ones: Q-&gt;D, R-&gt;T, B-&gt;L, N-&gt;S. O
		/// (castling) and P stay, and lowercase file letters are never touched, e.g. "Nf3" -&gt;
		/// "Sf3".
		/// </summary>
		static char replace (char c)
		{
			char res = c;
			switch (c) {
			case 'Q':
				res = 'D';
				break;

			case 'R':
				res = 'T';
				break;

			case 'B':
				res = 'L';
				break;

			case 'N':
				res = 'S';
				break;

			case 'O':
				break;

			case 'P':
				break;
			}
			return res;
		}

		/// <summary>
		/// Uses German piece letters for German; other languages keep algebraic notation
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string reformatMoveString (string str)
		{
			string lang = loc.L.Culture.TwoLetterISOLanguageName;
			if (lang == "de") {
				// One static builder is shared by all calls and emptied at the start of each.
				sb.Length = 0;
				for (int i = 0; i < str.Length; i++)
					sb.Append (replace (str [i]));
				return sb.ToString ();
			} else
				return str;
		}
		/// <summary>
		/// string builder
		/// </summary>
		public static System.Text.StringBuilder sb = new System.Text.StringBuilder ();
	}
}
