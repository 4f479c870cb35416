/*
 * Writes an object graph as text and reads it back by reflection: objects as braces of name=value
 * pairs ended by semicolons, arrays and collections in parentheses, an optional bracketed type
 * name before a collection, strings in double quotes and null as an unquoted euro sign. Serialize
 * walks values with saveVal, which recurses through save, saveArray and saveCollection.
 * Deserialize tokenizes with nextToken and parses with readMember, readPropValPair and
 * readArrayValues, keeping one token of lookahead in curTok. The writer, reader, position
 * counters, indent and sb are instance fields, so calls on one instance must not overlap.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Text;
using System.Diagnostics;

namespace synovik
{
	public class SynovikSerializerException : Exception 
	{
		public SynovikSerializerException(string str) : base(str) {}
	}

	enum TokenType 
	{ 
		IdentString, Equal, BrOn, BrOff, Number, Semi,
		ArrayStart, ArrayEnd, TypeStart, TypeEnd, 
		Eof
	};

	struct Token 
	{
		public TokenType tt;
		public Object val;
		public Token(TokenType tt, object val) { this.tt = tt; this.val = val;}
		public Token(TokenType tt) { this.tt = tt; this.val = null;}
	};

	public class SynovikSerializer
	{
		public SynovikSerializer()
		{
		}


		#region Writing

		/// <summary>
		/// Target of the current Serialize call; null outside it.
		/// </summary>
		TextWriter sw;
		/// <summary>
		/// When true, no line breaks or indentation are written, only the tokens.
		/// </summary>
		public bool WriteCompressed = false;

		private void writeLine(string str)
		{
			if (WriteCompressed)
				sw.Write(str);
			else
				sw.WriteLine(str);
		}

		/// <summary>
		/// Invariant formatting, so numbers use a dot as the decimal separator whatever the current
		/// culture.
		/// </summary>
		CultureInfo NeutralCulture = new CultureInfo("");

		/// <summary>
		/// Scratch buffer shared by escapeString and the token readers; each clears it before use.
		/// </summary>
		StringBuilder sb = new StringBuilder();

		/// <summary>
		/// Wraps the text in quotes and doubles inner quotes, so a"b becomes "a""b", which
		/// readString turns back.
		/// </summary>
		private string escapeString(string str)
		{
			sb.Length = 0;
			sb.Append('"');
			for (int i = 0 ; i < str.Length ; i++)
			{
				char c = str[i];
				sb.Append(c);
				if (c == '"') 
					sb.Append('"');
			}
			sb.Append('"');
			return sb.ToString();
		}

		/// <summary>
		/// Writes the value and a semicolon; null becomes the euro sign, which convertValue reads
		/// back as null when it is unquoted.
		/// </summary>
		private void savePrimitive(object o)
		{
			if (o == null)
				writeLine("€;");
			else
			{
				if (o is string)
				{
					sw.Write(escapeString((string)o));
					writeLine(";");
				}
				else
				{
					if (o is double)
					{
						double d = (double)o;
						sw.Write(d.ToString(NeutralCulture));
					}
					else
						sw.Write(Convert.ToString(o, NeutralCulture));
					writeLine(";");
				}
			}
		}

		/// <summary>
		/// Writes name=value for one member. Null values write nothing, so on reading such members
		/// keep whatever the new instance holds.
		/// </summary>
		private void save(MemberInfo mi, object o)
		{
			XmlIgnoreAttribute a = Attribute.GetCustomAttribute(mi, typeof(XmlIgnoreAttribute), true) as XmlIgnoreAttribute;
			if (a != null)
				return;
			object val = null;
			PropertyInfo pi = mi as PropertyInfo;
			// Properties are written only when both readable and writable and not indexers, so
			// read-only ones and indexers are skipped.
			if (pi != null && pi.CanRead && pi.CanWrite && pi.GetIndexParameters().Length == 0) 
				val = pi.GetValue(o, null);
			else
			{
				FieldInfo fi = mi as FieldInfo;
				if (fi != null)
					val = fi.GetValue(o);
			}

			if (val != null) 
			{
				writeIndent();
				sw.Write(mi.Name + "=");
				saveVal(val, mi);
			}
		}


		/// <summary>
		/// Each element must be exactly defaultElType or null; an instance of a subclass throws
		/// SynovikSerializerException.
		/// </summary>
		private void saveArray(IEnumerable en, Type defaultElType)
		{
			writeLine("(");
			indent++;
			foreach (object el in en)
			{
				writeIndent();
				if (el != null && el.GetType() != defaultElType)
					ex(String.Format("Can't save {0} in collection", el.GetType().Name));
				saveVal(el, null);
			}
			indent--;
			writeIndent();
			writeLine(")");
		}


		/// <summary>
		/// A collection needs XmlElementAttribute with a Type; that type's full name is written in
		/// brackets so the reader can resolve the element type.
		/// </summary>
		private void saveCollection(ICollection coll, MemberInfo mi)
		{
			XmlElementAttribute xea =  Attribute.GetCustomAttribute(mi, typeof(XmlElementAttribute)) as XmlElementAttribute;
			if (xea == null)
				ex("Collection must have XmlElement Attribute");
			sw.Write("[{0}]", xea.Type.FullName);
			saveArray(coll, xea.Type);

		}
	

		private void saveVal(object o, MemberInfo mi)
		{
			// Converted first, so the sortable text is then written as a quoted string.
			if (o is DateTime)
				o = ((DateTime)o).ToString("s", DateTimeFormatInfo.InvariantInfo);

			if (o == null || o is string)
				savePrimitive(o);
			else
			{
				Type t = o.GetType();
				// Enums are written by name.
				if (t.IsEnum)
					savePrimitive(o.ToString());
				else
					if (t.IsPrimitive)
					savePrimitive(o);
				else
					if (t.IsArray)
				{
					Type tel = o.GetType().GetElementType();
					saveArray((Array)o, tel);
				}
				else
					if ( o is ICollection)
					saveCollection(o as ICollection, mi);
				else
				{
					// Objects list public instance fields, then properties, one name=value per
					// line.
					writeLine("{");
					indent++;
					
								FieldInfo[] fis = t.GetFields();
					for (int i = 0 ; i < fis.Length ; i++)				
						if (!fis[i].IsStatic)
							save(fis[i], o);

					PropertyInfo[] pis = t.GetProperties();
					for (int i = 0 ; i < pis.Length ; i++)
						save(pis[i], o);
					
					indent--;
					writeIndent();
					writeLine("}");
				}
			}
		}

		private int indent;
		private void writeIndent()
		{
			if (WriteCompressed)
				return;

			for (int i = 0 ; i < indent ; i++)
				sw.Write(' ');
		}

		/// <summary>
		/// The StreamWriter is flushed but not disposed, so the stream stays open.
		/// </summary>
		public void Serialize(Stream stream, object o)
		{
			StreamWriter s = new StreamWriter(stream, Encoding.UTF8);
			this.Serialize(s, o);
			stream.Flush();
		}

	
		public void Serialize(TextWriter textWriter, object o)
		{
			sw = textWriter;
			indent = 0;
			saveVal(o, null);
			sw.Flush();
			sw = null;
		}

		#endregion Writing


		#region Reading



		/// <summary>
		/// Reads as UTF-8; the reader is not disposed.
		/// </summary>
		public object Deserialize(Stream stream, Type type)
		{
			StreamReader sr = new StreamReader(stream, Encoding.UTF8);
			return this.Deserialize(sr, type);
		}



		/// <summary>
		/// Moves the one-token lookahead; the parsers inspect curTok before calling this.
		/// </summary>
		void advance() { curTok = this.nextToken();}

		/// <summary>
		/// Always throws, adding the current reading position to the message.
		/// </summary>
		private void ex(string txt)
		{
			
			string info = String.Format("Deserialization error: {0} at line {1} col {2}", txt, line, col);
			
			throw new SynovikSerializerException(info);
		}


		bool isDelim(char c) 
		{
			int i = ";{}[]()=\"".IndexOf(c);
			if (i >= 0) 
				return true;
			else return false;
		}

		/// <summary>
		/// Collects characters up to a delimiter or the end of input. Whitespace does not end it,
		/// so x y; yields the identifier x y. Numbers and enum names are read this way too.
		/// </summary>
		Token readIdent(char start) 
		{
			sb.Length = 0;
			sb.Append(start);
			int c;
			while (true)
			{
				c = tr.Peek();
				// End of input is -1 and ends the identifier like a delimiter.
				if (c == -1 || isDelim((char)c)) 
					break;
				sb.Append((char)c);
				read();
				if (c == -1) 
					break;
			}
			return new Token(TokenType.IdentString, sb.ToString());
		}

		int col;
		int line;

		/// <summary>
		/// Counts columns and lines for error messages; a newline moves to column 0 of the next
		/// line.
		/// </summary>
		int read() 
		{ 
			int x = tr.Read(); 
			col++;
			if (x == '\n')
			{
				line++;
				col = 0;
			}
			return x;
		}


		/// <summary>
		/// Set while the current token is a quoted string, so a quoted euro sign stays text.
		/// </summary>
		bool fQuoted;

		/// <summary>
		/// Called after the opening quote; a doubled quote adds one quote and a single quote ends
		/// the string, so "a""b" gives a"b.
		/// </summary>
		Token readString() 
		{
			fQuoted = true;
			sb.Length = 0;
			while (true) 
			{
				int c = read();
				if (c == '\"') 
				{
					if (tr.Peek() != '"')
						break;
					else
						read();
				}
				sb.Append((char)c);
				if (c == -1) 
					break;
			}
			return new Token(TokenType.IdentString, sb.ToString());
		}

		/// <summary>
		/// Skips every character at or below space, then maps single delimiter characters to
		/// tokens; anything else starts a quoted string or an identifier.
		/// </summary>
		Token nextToken()
		{
			int c = -1;
			fQuoted = false;
			while ( (c = read()) >= 0 && c <= ' ') 
				if (c == -1)
					break;
			if (c == -1)
				return new Token(TokenType.Eof);
			else
			if (c == '{') 
				return new Token(TokenType.BrOn);
			else
			if (c == '}')
				return new Token(TokenType.BrOff);
			else
			if (c == '(')
				return new Token(TokenType.ArrayStart);
			else
			if (c == ')')
				return new Token(TokenType.ArrayEnd);
			else
			if (c == '[')
				return new Token(TokenType.TypeStart);
			else
			if (c == ']')
				return new Token(TokenType.TypeEnd);
			else
			if (c == '=')
				return new Token(TokenType.Equal);
			else
			if (c == ';')
				return new Token(TokenType.Semi);
			else
			if (c == '\"')
				return this.readString();
			else
				return this.readIdent((char)c);
		}

		private void semiAdvance()
		{
			if (curTok.tt == TokenType.Semi)
				advance();
		}

		/// <summary>
		/// Turns token text into a value of the given type, and a null type, as for an unknown
		/// member, yields null. Failed conversions are logged and give null, except DateTime, which
		/// falls back to the default DateTime.
		/// </summary>
		private object convertValue(Type type, string str)
		{
			object o = null;
			if (type == null)
				return o;
			// The unquoted euro sign token stands for null.
			if (str == "€" && !fQuoted)
				return null;
			try 
			{
				if (type.Equals(typeof(int)))
					return Convert.ToInt32(str, NeutralCulture);
				else
					if (type == typeof(byte))
					return Convert.ToByte(str, NeutralCulture);
				else
					if (type.Equals(typeof(string))) 
					return str;
				else
					if (type.Equals(typeof(bool)))
					return Convert.ToBoolean(str, NeutralCulture);
				else
					if (type.Equals(typeof(double)))
					return Convert.ToDouble(str, NeutralCulture);
				else
					if (type == typeof(DateTime))
				{
					try 
					{
						return DateTime.Parse(str, DateTimeFormatInfo.InvariantInfo);
					}
					catch(Exception)
					{
					}
					return new DateTime();
				}
				else
					if (type.IsEnum)
					return melsatix.Util.parseEnum(type, str);
				else
					if (type.IsPrimitive)
					return Convert.ChangeType(str, type, NeutralCulture);
			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Reads name=value into o, trying a writable property first and then a field. A null
		/// result for a primitive type keeps the current value. A name matching neither is still
		/// parsed and its value dropped. The trailing semicolon is optional.
		/// </summary>
		private void readPropValPair(object o)
		{
			if (curTok.tt != TokenType.IdentString)
				ex("ident string expected");
			string ident = curTok.val as string;
			this.advance();
			if (curTok.tt != TokenType.Equal)
				ex("= expected");
			this.advance();
			object v = null;
			if (o != null) 
			{
				Type type = o.GetType();
				PropertyInfo pi = type.GetProperty(ident);
				if (pi != null && pi.CanWrite) 
				{
					v = this.readMember(pi.PropertyType);
					if (v == null && pi.PropertyType.IsPrimitive)
						v = pi.GetValue(o, null);
					pi.SetValue(o, v, null);
					this.semiAdvance();
					return;
				}
				FieldInfo fi = type.GetField(ident);
				if (fi != null) 
				{
					v = this.readMember(fi.FieldType);
					if (v == null && fi.FieldType.IsPrimitive)
						v = fi.GetValue(o);
					fi.SetValue(o, v);
					this.semiAdvance();
					return;
				}
			}
			v = this.readMember(null);
			this.semiAdvance();
		}



		private void readPropValPairs(object o)
		{
			while (curTok.tt != TokenType.BrOff && curTok.tt != TokenType.Eof)
				this.readPropValPair(o);
		}

		/// <summary>
		/// Reads values up to the closing parenthesis, each followed by an optional semicolon.
		/// </summary>
		private ArrayList readArrayValues(Type elemType)
		{
			ArrayList al = new ArrayList();
			while(curTok.tt != TokenType.ArrayEnd && curTok.tt != TokenType.Eof) 
			{
				al.Add(this.readMember(elemType));
				this.semiAdvance();
			}
			return al;
		}

		/// <summary>
		/// Assemblies of every type instantiated during this read, searched by findType.
		/// </summary>
		private Hashtable assemblies;

		/// <summary>
		/// Tries Type.GetType, then each recorded assembly by full name and then by short name; an
		/// unresolved name gives null.
		/// </summary>
		private Type findType(string shortName)
		{
			Type t = Type.GetType(shortName, false);
			if (t != null)
				return t;
			foreach (Assembly ass in assemblies.Keys) 
			{
				t = ass.GetType(shortName, false);
				if (t != null)
					break;
				Type[] tas = ass.GetTypes();
				foreach (Type tt in tas)
					if (tt.Name == shortName) 
					{
						t = tt;
						break;
					}
				if (t != null)	
					break;
			}
			return t;
		}

		/// <summary>
		/// Parses one value: an optional bracketed type, then an object in braces, a scalar or a
		/// list in parentheses. Braces create an instance of baseType; if that fails, o stays null
		/// and the members are read and dropped.
		/// </summary>
		private object readMember(Type baseType)
		{
			object o = null;

			Type t = null;
			if (curTok.tt == TokenType.TypeStart)
			{
				this.advance();
				if (curTok.tt != TokenType.IdentString)
					ex("Identifier expected");
				string shortName = curTok.val.ToString();
				this.advance();
				if (curTok.tt != TokenType.TypeEnd)
					ex("] expected");
				t = findType(shortName);
				this.advance();
			}

			switch(curTok.tt) 
			{
				case TokenType.BrOn:

					try 
					{
						o = Activator.CreateInstance(baseType);
						assemblies[baseType.Assembly] = baseType.Assembly;
					} 
					catch(Exception) {}

					this.advance();
					this.readPropValPairs(o);
					this.advance();
					break;

				case TokenType.IdentString:
					if (t == null) t = baseType;
					o = convertValue(t, curTok.val as string);
					this.advance();
					break;

				case TokenType.ArrayStart:
					// The element type comes from the prefix, otherwise from an array baseType.
					Type elType = null;
					if (t != null) elType = t; else
					if (baseType != null && baseType.IsArray) elType = baseType.GetElementType();
				
					this.advance();
					ArrayList arr = this.readArrayValues(elType);
					this.advance();
					// An array target gets a typed array and an ArrayList target gets the list
					// itself; any other target gets null, though the values are still consumed.
					if (baseType != null && baseType.IsArray) 
						o = arr.ToArray(elType);
					else
						if (baseType == typeof(ArrayList))
						o = arr;
					break;

				default:
					ex("Can't read element");
					break;
			}
			return o;
		}


		TextReader tr;
		Token curTok;

		public object Deserialize(TextReader textReader, Type type)
		{
			line = 1; col = 0;
			this.tr = textReader;
			// Created fresh on each call, so type lookup only sees assemblies from this read.
			assemblies = new Hashtable(); 
			this.advance();
			object o = this.readMember(type);
			tr = null;
			assemblies = null;
			
			return o;
		}

		#endregion Reading
	}
}
