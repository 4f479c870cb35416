/*
 * Collects static helpers. They cover creating objects from type names and running a static main
 * by reflection, culture-neutral formatting and a byte encoding of strings. They also cover
 * splitting strings, console progress output and floor rounding, along with a numeric-aware string
 * comparer, byte-array helpers and a TextWriter that writes to the debug output. runApp and
 * createObjectWithDeepLookup both go through createObject, and every instance is made by
 * createInstance, which yields null on failure.
 */
using System;
using System.IO;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;

namespace solritec
{
    public class Util
    {
		static string lastAction;

		/// <summary>
		/// Gives null both for a null type and when construction throws, so callers only need to
		/// test for null.
		/// </summary>
		private static object createInstance(Type t)
		{
                    try {
			if(t != null)
			{
				object o=Activator.CreateInstance(t);
				if(o!=null) return o;
			}
                    } catch {
                    }
			return null;
		}


		public static object createObjectWithDeepLookup(string clName)
		{
			object o = createObject(clName);
			if(o!=null) return o;

			// Type.GetType searches only this assembly and the core library for plain names, so
			// the assembly of the code that called this method is tried next.
			Assembly ass = Assembly.GetCallingAssembly(); 
			o = createInstance(ass.GetType(clName, false));
			if(o!=null) return o;

			return null;
		}

		public static object createObject(string clName)
		{
			object um = null;
			Type ty = Type.GetType(clName, false);	// androidc-libs/ce: it's full der-type, like system.collections.arraylist, NOT c#/csharp: like systems.collections.arrayList

			// csharp? :
			if(ty==null)
			{
				// the _full_ type name?!: "System.Collections.ArrayList,System.Collections,Version=1.2,Culture=neutral,PublicKeyToken=3223"
				int ic = clName.LastIndexOf(',');
				// An assembly-qualified name is split at the last comma: "A.B,Lib" loads assembly
				// Lib and looks up type A.B there. Exceptions from Assembly.Load reach the caller.
				if(ic<0) return null;
				string assName = clName.Substring(ic+1);
				Assembly ass = Assembly.Load(assName);
				clName = clName.Substring(0, ic);
				ty = ass.GetType(clName);
				if(ty==null) return null;
			}
			// android/ce: the _full_ type name?!: "System.Collections.ArrayList"
			return createInstance(ty);
		}

		/// <summary>
		/// Reports failure by returning the exception instead of throwing, and null means main ran.
		/// main is invoked with no target, so it must be static, and args is passed as its single
		/// parameter; a missing main surfaces as a caught NullReferenceException.
		/// </summary>
		public static Exception runApp(string name, string[] args)
		{
			try
			{
				object m1 = createObject(name);
				if(m1==null)
				{
					return new ApplicationException(string.Format("Can't create class '{0}'", name));
				}
				MethodInfo m = m1.GetType().GetMethod("main");
				m.Invoke(null, new object[]{args});
				return null;
			}
			catch(Exception e)
			{
				return e;
			}
		}
	    /// <summary>
	    /// An empty culture name gives the invariant culture, so numbers use '.' as the decimal
	    /// separator whatever the device setting.
	    /// </summary>
	    static public CultureInfo NeutralCulture =new CultureInfo("");
	
		public static string double2String(double d)
		{
			return Convert.ToString(d, NeutralCulture);
		}
		/// <summary>
		/// Chars below 255 become one byte. Others become 255 followed by the high and low byte:
		/// 'A' gives 65, and U+0100 gives 255, 1, 0.
		/// </summary>
		public static byte[] string2byteArray(string str)
		{
			int len = str.Length; // == Encoding.Unicode.GetBytes(str).Length( too slow, but little better abstracted...)
			MemoryStream ms = new MemoryStream(len);
			for (int i = 0; i < len; i++) {
				int c = str[i];
				if (c < 255)
					ms.WriteByte((byte) c);
				else {
					ms.WriteByte(255);
					ms.WriteByte((byte) (c >> 8));
					ms.WriteByte((byte) (c & 0xff));
				}
			}
			ms.Close(); 
			return ms.ToArray();
		}

		/// <summary>
		/// Reverses string2byteArray. It stops at the first zero byte, so a string containing char
		/// 0 comes back cut at that point.
		/// </summary>
		public static string byteArray2string(byte[] b)
		{
			MemoryStream mr = new MemoryStream(b);
			int c;
			StringBuilder s = new StringBuilder(b.Length);
			while ((c = mr.ReadByte()) >= 0) {
				if (c == 0) {
					break;
				}
				char nc;
				if (c < 255)
					nc = (char) c;
				else
					nc = (char) ( (mr.ReadByte() << 8) +  mr.ReadByte() );
				s.Append(nc);
			}
			mr.Close(); 
			return s.ToString();
		}

		public static string neutralFormat(string o, params object[] p)
		{
			return string.Format(NeutralCulture, o, p);
		}

		public static string getAssVersion(Assembly ass)
		{
			if(ass==null) ass = Assembly.GetExecutingAssembly(); 
			string fn = ass.FullName; //"fox, Version=1.00.00, Culture=neutral, PublicKeyToken=63be757af43812d1"
			int ip = fn.IndexOf("Version=");
			if(ip<0) return "1.0.0";
			int no = fn.IndexOf(",", ip);
			if(no<0) return "1.0.0";
			ip+=8;
			if(no-ip<=0) return "1.0.0";

			string s = fn.Substring(ip, no-ip);
			return s;
		}


		/* from pocket-tr */

		static string connect(string line, char c)
		{
			// Collapses each run of the doubled char: with ',' the line "a,,,,b" becomes "a,,b"
			// and then "a,b". The loop ends when a pass no longer shortens the line.
			string old, s = new string(c, 1), d = new string(c, 2);
			// \\ -> \, \" -> ", \, -> , as unescape
			do
			{
				old = line;
				line = old.Replace(d, s);
			}while(line.Length<old.Length);
			return line;
		}

		/// <summary>
		/// Drops empty pieces from adjacent or edge separators: " a,,b " split on ',' gives ["a",
		/// "b"]. When no piece is empty, the Split result is returned as is.
		/// </summary>
		public static string[] trimAndSplit(string line, params char[] c)
		{
			// remove leading & trailing white space
			line = line.Trim();
			// filter empty strings (after split)
			string[] line_comps = line.Split(c);
			int ie = 0;
			for(int i=0; i<line_comps.Length; i++)
				if(line_comps[i].Length==0)
					ie++;
			if(ie==0) return line_comps;
			string[] line_comp2 = new string[line_comps.Length - ie];
			ie = 0;
			for(int i=0; i<line_comps.Length; i++)
			{
				if(line_comps[i].Length==0)
					continue;
				line_comp2[ie++] = line_comps[i];
			}
			return line_comp2;
		}

		static void nullLogger(string action, int val)
		{
		}
		/// <summary>
		/// val is in tenths of a percent, so 456 prints "45.6 %", and the \r rewrites the same
		/// console line. A "." action, or a null action with a negative val, prints only a dot. A
		/// change of action starts a new line.
		/// </summary>
		static void progressLogger(string action, int val)
		{
			if(action=="." || (action==null && val<0))
			{
				Console.Write(".");
				return;
			}
			if(action==null) action = string.Empty;
			if(action.StartsWith("\n")) action = action.Substring(1);
			if(action!=lastAction)
			{
				Console.WriteLine();
				lastAction = action;
				Console.Write(action);
			}
			if(val>=0) Console.Write("\r{0} {1,6:f1} %", action, val/10.0);
		}

		static ProgressNotification _pn;
		/// <summary>
		/// Created once and reused, whereas NullProgressNotification builds a new instance on each
		/// read.
		/// </summary>
		public static ProgressNotification ConsoleProgressNotification
		{
			get
			{
				if(_pn==null) _pn = new ProgressNotification(progressLogger);
				return _pn;
			}
		}
		public static ProgressNotification NullProgressNotification
		{
			get
			{
				return new ProgressNotification(nullLogger);
			}
		}

		/// <summary>
		/// Floors toward negative infinity: 2.7 gives 2, while -2.3 truncates to -2, which is above
		/// d, so the result becomes -3.
		/// </summary>
		public static int roundItDown(double d) 
		{
			int r = (int)d;
			if(d<r)	// for d = -0.5; the compiler calculates r=0, not r=-1
				r-=1;
			return r;
		}

		public static bool showUrl(string str)
		{			
			return melsatix.ce.CeUtil.processExecute("iexplore.exe", str);
		}

    }

	/// <summary>
	/// Compares numerically when both strings parse as int, so "9" sorts before "10". Otherwise it
	/// falls back to string comparison, and a non-string or null argument counts as equal.
	/// </summary>
	public class StringNumberComparer : System.Collections.IComparer
	{
		public int Compare( object x, object y )
		{
			// empty collections. return 0
			string szX = x as string, szY = y as string;

			if ( szX == null || szY == null )
			{
				return 0;
			}
			else
			{
				try
				{
					int i1 = int.Parse(szX); 
					int i2 = int.Parse(szY); 
					return i1.CompareTo(i2);
				}
				catch (Exception)
				{
					return szX.CompareTo(szY);
				}
			}
		}
	}

	public partial class ByteArrayConverter
	{
		/// <summary>
		/// Copies size bytes starting at src[ofs]; with fReverse the order is flipped so dst[0]
		/// gets the last byte, swapping byte order.
		/// </summary>
		static unsafe void copyToPtr(byte[] src, int ofs, int size, byte* dst, bool fReverse)
		{
  		    for(int i=0; i<size; i++)
		    {
			    int j = fReverse ? size-i-1 : i;
			    dst[j] = src[ofs+i];
		    }

		}

		/// <summary>
		/// These wrappers call the matching overloads with false as the reverse flag.
		/// </summary>
		public static double getDouble(byte[] ba, int ofs)
		{
			return getDouble(ba, ofs, false);
		}
		public static int getInt(byte[] ba, int ofs)
		{
			return getInt(ba, ofs, false);
		}

		public static ushort getUShort(byte[] bp, int ofs)
		{
			return getUShort(bp, ofs, false);
		}

		static unsafe void copyFromPtr(byte* src, int dstOfs, int size, byte[] dst, bool fReverse)
		{
			for(int i=0; i<size; i++)
			{
				int j = fReverse ? size-i-1 : i;
				dst[dstOfs+j] = src[i];
			}
		}

		// custom
		public static void setUShort(byte[] bp, int ofs, int val)
		{
			setUShort(bp, ofs, val, false);
		}
	 }

	/// <summary>
	/// Sends each char to the debug output; TextWriter's other Write overloads funnel into
	/// Write(char) unless overridden.
	/// </summary>
	public class Logger : System.IO.TextWriter
	{
		public override Encoding Encoding{
			get{
				return null;
			}
		}
		public override void Write(char value)
		{
			System.Diagnostics.Debug.Write(value);
		}
	}

}
