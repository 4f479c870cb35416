/*
 * Gives indexed access to the games in a PGN file through a side file with ".sci" added to its
 * name. That side file holds a version byte followed by one little-endian 32-bit byte offset per
 * game. open builds it by scanning the PGN when it is missing or older than the PGN. The indexer
 * turns entry idx into a byte range that PgnGameInfo reads lazily, and addGame appends a game to
 * both files. Both streams stay open until close or finalization.
 */
using System;
using System.IO;

using brivalio.engine;
using brivalio.db;

namespace brivalio.pgn {
	public class PgnDb: IDatabase {
		const int IndexVersion = 1;
		
		public delegate void ProgressDelegate(int percent);
		private ProgressDelegate pdg;
		
		private string fileName;
		
		internal Stream sPgn;
		Stream sIndex;
		
		public PgnDb() {
		}
		
		public string Name { get {
			return fileName;
		}}
		
		/// <summary>
		/// Little-endian decoding, matching toByteArray and BinaryWriter.Write(int).
		/// </summary>
		private static int toInt32(byte[] ar, int ofs) {
			return
				  ar[ofs + 0]
				| (ar[ofs + 1] << 8)
				| (ar[ofs + 2] << 16)
				| (ar[ofs + 3] << 24);
		}
		private static void toByteArray(int val, byte[] ar, int ofs) {
			ar[ofs + 0] = (byte) (val & 0xFF);
			ar[ofs + 1] = (byte) ((val >> 8) & 0xFF);
			ar[ofs + 2] = (byte) ((val >> 16) & 0xFF);
			ar[ofs + 3] = (byte) ((val >> 24) & 0xFF);
		}
		
		private byte[] buffer = new byte[4];
		/// <summary>
		/// Reads the offset at the index stream's current position, so the caller must seek first;
		/// shares the 4-byte buffer with addGame.
		/// </summary>
		private int readIndex() {
			sIndex.Read(buffer, 0, 4);
			return toInt32(buffer, 0);
		}
		
		/// <summary>
		/// A game starts at a '[' that begins a line after a line that began with anything else.
		/// Consecutive tag lines, even with blank lines between them, therefore give one offset. A
		/// line opening with whitespace counts as a non-tag line, so an indented '[' is not
		/// recorded.
		/// </summary>
		private bool buildIndex() {
			int BUF_SIZE = 4096;
			if (sIndex != null)
				sIndex.Close();
			
			sIndex = new FileStream(fileName + ".sci", FileMode.OpenOrCreate);
			sIndex.SetLength(0);
			sIndex.WriteByte(IndexVersion);
			
			BinaryWriter bw = new BinaryWriter(sIndex);
			if (pdg != null)
				pdg(1);
			
			sPgn.Seek(0, SeekOrigin.Begin);
			byte[] ar = new byte[BUF_SIZE];
			bool fInTags = false;
			bool fStart = true;
			
			int offset = 0, pos;
			int len;
			do {
				// pos is the file offset of ar[0], so pos + i is the file offset of the '['.
				pos = (int) sPgn.Position;
				len = sPgn.Read(ar, 0, ar.Length);
				for (int i = 0; i < len; i++) {
					char c = (char) ar[i];
					if (c == '[' && fStart != false) {
						if (fInTags == false) {
							fInTags = true;
							offset = pos + i;
							bw.Write(offset);
						}
						fStart = false;
					} else if (c == '\r' || c == '\n') {
						fStart = true;
					} else {
						if (fStart)
							fInTags = false;
						fStart = false;
					}
				}
			} while (len >= ar.Length);
			bw.Flush();
			return true;
		}
		private bool checkOrCreateIndex() {
			string siName = fileName + ".sci";
			if (File.Exists(siName) == false)
				return buildIndex();
			// The index is rebuilt when it was last written before the PGN.
			if (File.GetLastWriteTime(siName).CompareTo(File.GetLastWriteTime(fileName)) < 0)
				return buildIndex();
			sIndex = new FileStream(fileName + ".sci", FileMode.Open, FileAccess.ReadWrite);
			return true;
		}
		private void open(FileMode fm) {
			sPgn = new FileStream(fileName, fm, FileAccess.ReadWrite);
			checkOrCreateIndex();
		}
		public void close() {
			internalClose();
			sPgn = null;
			sIndex = null;
			// The streams are already closed, so the finalizer is not needed.
			GC.SuppressFinalize(this);
		}
		private void internalClose() {
			if (sPgn != null) {
				sPgn.Close();
				sIndex.Close();
			}
		}
		~PgnDb() {
			internalClose();
		}
		
		public static IDatabase open(string fName, bool fCreateNew, ProgressDelegate pdg) {
			PgnDb db = new PgnDb();
			db.pdg = pdg;
			db.fileName = fName;
			FileMode fm = FileMode.OpenOrCreate;
			if (fCreateNew)
				fm = FileMode.Create;
			db.open(fm);
			return db;
		}
		
		#region Implementation of IDatabase
		/// <summary>
		/// The length minus the version byte, divided by four bytes per entry: a 9-byte index holds
		/// two games.
		/// </summary>
		public int	Count { get {
			long len = sIndex.Length - 1;
			return (int) (len / 4);
		} }
		
		/// <summary>
		/// Game idx spans from its own offset to the next game's offset, or to the end of the PGN
		/// for the last game.
		/// </summary>
		public IGameInfo this[int idx] { get {
			
			if (idx >= Count)
				throw new IndexOutOfRangeException();
			
			sIndex.Seek(idx * 4 + 1, SeekOrigin.Begin);
			int pos = readIndex();
			int end = (int) sPgn.Length;
			if (idx < Count - 1) {
				sIndex.Seek((idx + 1) * 4 + 1, SeekOrigin.Begin);
				end = readIndex();
			}
			return new PgnGameInfo(sPgn, pos, end - pos);
		}}
		
		/// <summary>
		/// Appends the game text at the end of the PGN and writes its start offset as a new index
		/// entry.
		/// </summary>
		public void addGame(GameInfo gi) {
			sPgn.Seek(0, SeekOrigin.End);
			int pos = (int) sPgn.Position;
			MemoryStream ms = new MemoryStream(500);
			StreamWriter sw = new StreamWriter(ms, System.Text.Encoding.Default);
			gi.writeInfo(sw);
			sw.Close();
			byte[] ar = ms.ToArray();
			// A byte order mark (Mono's default encoding writes one) would hide the game's first
			// '[' from buildIndex, so it is left out.
			int bom = System.Text.Encoding.Default.GetPreamble().Length;
			sPgn.Write(ar, bom, ar.Length - bom);
			
			sIndex.Seek(0, SeekOrigin.End);
			toByteArray(pos, buffer, 0);
			sIndex.Write(buffer, 0, 4);
		}
		#endregion
	} //PgnDb
	
	internal struct PgnIndexEntry {
		uint ofs;
	}
}
