/*
 * Writes a Settings object to text with SynovikSerializer, prints it and reads it back with its
 * type given, checks 12 against the 1..10 range attribute, and stores split file names in a
 * two-entry cache whose handler prints each evicted key.
 */
using System;
using System.IO;
using melsatix.ui.dlg;
using solritec.cache;
using synovik;

namespace MelsatixExample
{
	/// <summary>
	/// Settings a program would show in an AttributedDialog and keep with SynovikSerializer.
	/// </summary>
	public class Settings
	{
		[DLayout("Player name")]
		public string Player="Anna \"Ace\" Berg";
		/// <summary>
		/// The range attribute is the one checked directly on 12.
		/// </summary>
		[DLayout("Level"), DIntValueRange(1, 10)]
		public int Level=3;
		[DLayout("Sound")]
		public bool Sound=true;
		public string[] Recent={"a.pgn", "b.pgn"};
	}

	public class Program
	{
		static void Main(string[] args)
		{
			Settings s=new Settings();
			// Changed from the default 3, so the read-back shows the round trip.
			s.Level=7;
			StringWriter sw=new StringWriter();
			new SynovikSerializer().Serialize(sw, s);
			Console.WriteLine(sw);

			Settings back=(Settings)new SynovikSerializer().Deserialize(new StringReader(sw.ToString()), typeof(Settings));
			Console.WriteLine("Read back: {0}, level {1}, sound {2}, {3} recent files", back.Player, back.Level, back.Sound, back.Recent.Length);

			string err=null;
			// err is passed by ref for isValid to fill in.
			Console.WriteLine("Level 12 valid: {0} ({1})", new DIntValueRangeAttribute(1, 10).isValid("12", s, ref err), err);

			Cache cache=new Cache();
			cache.MaxEntries=2;
			cache.EntryMovedOut+=delegate(object key, object val) { Console.WriteLine("Evicted {0}", key); };
			foreach(string f in melsatix.Util.trimAndSplit(" a.pgn, b.pgn,, c.pgn ", ','))
				cache.store(f, f.Length);
		}
	}
}
