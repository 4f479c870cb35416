using System;

namespace solritec
{
	/// <summary>
	/// Values read from and written to byte arrays in the machine's byte order, or reversed with
	/// fReverse.
	/// </summary>
	public partial class ByteArrayConverter
	{
		public static unsafe double getDouble(byte[] ba, int ofs, bool fReverse)
		{
			double d;
			copyToPtr(ba, ofs, sizeof(double), (byte*)&d, fReverse);
			return d;
		}

		public static unsafe int getInt(byte[] ba, int ofs, bool fReverse)
		{
			int i;
			copyToPtr(ba, ofs, sizeof(int), (byte*)&i, fReverse);
			return i;
		}

		public static unsafe ushort getUShort(byte[] bp, int ofs, bool fReverse)
		{
			ushort u;
			copyToPtr(bp, ofs, sizeof(ushort), (byte*)&u, fReverse);
			return u;
		}

		public static unsafe void setUShort(byte[] bp, int ofs, int val, bool fReverse)
		{
			ushort u=(ushort)val;
			copyFromPtr((byte*)&u, ofs, sizeof(ushort), bp, fReverse);
		}
	}
}
