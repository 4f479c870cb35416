/*
 * Loads one game of a PGN file on demand from a byte range of a shared stream. init reads the
 * range once into the inherited tag table. It stores each tag line under its key, and all other
 * lines, trimmed and joined with spaces, under "#game#". Root parses that movetext from the FEN
 * tag on first access.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using brivalio.engine;
using brivalio.db;

namespace brivalio.pgn {
	internal class PgnGameInfo : GameInfo {
		private Stream str;
		private int ofs;
		private int len;
		internal PgnGameInfo(Stream str, int ofs, int len) {
			this.str = str;
			this.ofs = ofs;
			this.len = len;
			root = null;
		}
		bool fMovesOK;
		private void parseGame() {
			string s = getTag("#game#");
			string fen = getTag("FEN");
			root = MLParser.parse(fen, s, out fMovesOK);
		}
		override public MoveNode Root { get {
			if (root == null)
				parseGame();
			return root;
		}}
		
		/// <summary>
		/// For example [Event "Open"] stores "Open" under "Event". Lines with no key, or with a
		/// missing or empty quoted value, are skipped.
		/// </summary>
		private void parsePgn(StreamReader sr) {
			string mlt = string.Empty;
			string s;
			while ((s = sr.ReadLine()) != null) {
				s = s.Trim();
				if (s.Length == 0)
					continue;
				if (s.StartsWith("[")) {
					int firstSpace = s.IndexOf(' ');
					if (firstSpace < 2)
						continue;
					string key = s.Substring(1, firstSpace - 1);
					int quote1 = s.IndexOf('"', firstSpace);
					int quote2 = s.LastIndexOf('"');
					if (quote2 <= quote1 + 1)
						continue;
					string val = s.Substring(quote1 + 1, quote2 - quote1 - 1);
					htTags[key] = val;
				} else {
					mlt += s + " ";
				}
			}
			htTags["#game#"] = mlt;
		}
		/// <summary>
		/// Only the first call loads data; without a stream the table stays empty.
		/// </summary>
		protected override void init() {
			if (htTags != null)
				return;
			htTags = new System.Collections.Hashtable();
			if (str == null)
				return;
			byte[] ar = new byte[len];
			// This moves the position of the stream shared with PgnDb.
			str.Seek(ofs, SeekOrigin.Begin);
			// The whole game range is read into memory, as far as the stream holds it, and decoded
			// with the system default code page.
			int n = 0, r;
			while (n < len && (r = str.Read(ar, n, len - n)) > 0)
				n += r;
			StreamReader sr = new StreamReader(new MemoryStream(ar, 0, n), System.Text.Encoding.Default);
			parsePgn(sr);
			sr.Close();
		}
	} //PgnGameInfo
} //namespace brivalio.pgn
