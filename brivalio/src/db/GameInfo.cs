using System;
using System.IO;
using System.Text;
using System.Collections;

namespace brivalio.db
{
	public enum GameResultEnum
	{
		WW, BW, REMIS, LINE
	}

	public interface IGameInfo
	{
		string getTag(string key);
		void setTag(string key, string val);
		MoveNode Root { get; set; }
		GameResultEnum Result { get; set; }
	}

	public interface IDatabase
	{
		string Name { get; }
		int Count { get; }
		IGameInfo this[int idx] { get; }
		void addGame(GameInfo gi);
		void close();
	}

	/// <summary>
	/// A game record: its PGN tags and its move tree.
	/// </summary>
	public class GameInfo : IGameInfo
	{
		static readonly string[] resultTokens={"1-0", "0-1", "1/2-1/2", "*"};
		static readonly string[] rosterTags={"Event", "Site", "Date", "Round", "White", "Black", "Result"};
		protected Hashtable htTags;
		protected MoveNode root;

		public GameInfo()
		{
		}

		/// <summary>
		/// Runs before any tag is read; a subclass may fill htTags here.
		/// </summary>
		protected virtual void init()
		{
			if(htTags==null)
				htTags=new Hashtable();
		}

		public string getTag(string key)
		{
			init();
			return htTags[key] as string;
		}

		public void setTag(string key, string val)
		{
			init();
			htTags[key]=val;
		}

		public virtual MoveNode Root
		{
			get { return root; }
			set { root=value; }
		}

		public void setDateToday()
		{
			setTag("Date", DateTime.Now.ToString("yyyy.MM.dd"));
		}

		public GameResultEnum Result
		{
			get
			{
				int i=Array.IndexOf(resultTokens, getTag("Result"));
				return i<0 ? GameResultEnum.LINE : (GameResultEnum)i;
			}
			set { setTag("Result", resultTokens[(int)value]); }
		}

		ArrayList tagKeys()
		{
			init();
			ArrayList keys=new ArrayList();
			foreach(string k in rosterTags)
				if(htTags.ContainsKey(k))
					keys.Add(k);
			ArrayList rest=new ArrayList();
			foreach(string k in htTags.Keys)
				if(!keys.Contains(k) && k!="#game#")
					rest.Add(k);
			rest.Sort();
			keys.AddRange(rest);
			return keys;
		}

		/// <summary>
		/// One "Key: value" line a tag.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb=new StringBuilder();
			foreach(string k in tagKeys())
				sb.Append(k).Append(": ").Append(getTag(k)).Append("\r\n");
			return sb.ToString();
		}

		/// <summary>
		/// Writes the game in PGN: tag pairs, a blank line, the move text with its variations and
		/// comments, the result token and a blank line.
		/// </summary>
		public void writeInfo(StreamWriter sw)
		{
			foreach(string k in tagKeys())
				sw.WriteLine("[{0} \"{1}\"]", k, getTag(k));
			sw.WriteLine();
			string moves=new MoveStringBuilder(Root, null).ToString();
			sw.WriteLine((moves.Length>0 ? moves+" " : "")+resultTokens[(int)Result]);
			sw.WriteLine();
		}
	}
}
