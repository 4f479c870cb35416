/*
 * Holds a chess position as a 64-int board, with positive values for White, negative for Black and
 * magnitude as the piece type, plus side, castling rights, en passant square, move counters and an
 * incrementally kept Zobrist hash. Moves come from a pseudo-legal generator, and a move is legal
 * when makeMove leaves the mover's king unattacked. Each makeMove pushes the old hash, the
 * captured piece and the packed state onto the undo stack, and unmakeMove pops them, so calls must
 * pair up in last-in-first-out order with the same move int. The rules, FEN and text methods are
 * built on that make/test/unmake cycle, and a throwaway copy is used where the shown position must
 * not change.
 */
using System;
using System.Text;
using System.Collections;

namespace brivalio.engine
{
	/// <summary>
	/// A chess position with the full rules, FEN and SAN, and the search (Search.cs). Squares are
	/// 0..63, a1=0, b1=1 .. h8=63; col 0..7 are the files a..h, row 0..7 the ranks 1..8. A move
	/// is an int: from | to&lt;&lt;6 | promotion piece type&lt;&lt;12.
	/// </summary>
	public partial class Engine
	{
		public const string StartFen="rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
		/// <summary>
		/// Index in this string equals the piece type, 1 pawn to 6 king, so PieceChars[Math.Abs(p)]
		/// gives a piece letter and IndexOf gives back the type; index 0 is a blank for no piece.
		/// </summary>
		const string PieceChars=" PNBRQK";

		int[] b=new int[64];
		/// <summary>
		/// 1 is White to move, -1 Black; multiplying a board value by side makes the mover's pieces
		/// positive.
		/// </summary>
		int side=1;
		/// <summary>
		/// 1: white O-O, 2: white O-O-O, 4: black O-O, 8: black O-O-O.
		/// </summary>
		int castle;
		/// <summary>
		/// The square a pawn skipped on its last double step, or -1; makeMove and unmakeMove store
		/// it plus one so -1 packs as 0.
		/// </summary>
		int ep=-1;
		int halfmove;
		int fullmove=1;
		/// <summary>
		/// Indexed by sideIdx: [1] White's king, [0] Black's; computeHash and makeMove keep it
		/// current.
		/// </summary>
		int[] kingSq=new int[2];
		ulong hash;

		// The undo stack, one entry a move made; hashHist also serves the repetition test.
		int hply;
		/// <summary>
		/// Start at 1024 plies; makeMove doubles all three together when hply reaches their length.
		/// </summary>
		int[] undoCap=new int[1024];
		int[] undoState=new int[1024];
		ulong[] hashHist=new ulong[1024];

		/// <summary>
		/// Filled once by the static constructor: per-square target lists for knight and king, and
		/// per-square rays in eight directions, each ending at the board edge.
		/// </summary>
		static int[][] knightTargets=new int[64][];
		static int[][] kingTargets=new int[64][];
		static int[][][] rays=new int[64][][];
		/// <summary>
		/// ANDed into castle for both the from and to square of every move, so moving a king or
		/// rook, or capturing on a rook's home square, drops the matching rights.
		/// </summary>
		static int[] castleMask=new int[64];
		/// <summary>
		/// Zobrist keys: zPiece is indexed by board value plus 6 (0..12) and square, zCastle by the
		/// whole 4-bit castle mask, zEp by the en passant file.
		/// </summary>
		static ulong[,] zPiece=new ulong[13,64];
		static ulong[] zCastle=new ulong[16];
		static ulong[] zEp=new ulong[8];
		static ulong zSide;

		static Engine()
		{
			int[] kd={1,2, 2,1, 2,-1, 1,-2, -1,-2, -2,-1, -2,1, -1,2};
			// Direction pairs (row step, column step): the first four are orthogonal and the last
			// four diagonal, an order isAttacked and generate rely on to tell rook from bishop
			// lines.
			int[] dirs={1,0, -1,0, 0,1, 0,-1, 1,1, 1,-1, -1,1, -1,-1};
			for(int sq=0;sq<64;sq++)
			{
				int r=sq>>3, c=sq&7;
				ArrayList kn=new ArrayList(), ki=new ArrayList();
				rays[sq]=new int[8][];
				for(int d=0;d<8;d++)
				{
					if(onBoard(r+kd[2*d], c+kd[2*d+1]))
						kn.Add((r+kd[2*d])*8+c+kd[2*d+1]);
					if(onBoard(r+dirs[2*d], c+dirs[2*d+1]))
						ki.Add((r+dirs[2*d])*8+c+dirs[2*d+1]);
					ArrayList ray=new ArrayList();
					for(int rr=r+dirs[2*d], cc=c+dirs[2*d+1]; onBoard(rr, cc); rr+=dirs[2*d], cc+=dirs[2*d+1])
						ray.Add(rr*8+cc);
					rays[sq][d]=(int[])ray.ToArray(typeof(int));
				}
				knightTargets[sq]=(int[])kn.ToArray(typeof(int));
				kingTargets[sq]=(int[])ki.ToArray(typeof(int));
				castleMask[sq]=15;
			}
			// e1 clears both White bits (3), h1 only O-O (1), a1 only O-O-O (2); e8, h8 and a8 do
			// the same for Black with 12, 4 and 8.
			castleMask[4]=15-3; castleMask[7]=15-1; castleMask[0]=15-2;
			castleMask[60]=15-12; castleMask[63]=15-4; castleMask[56]=15-8;
			// A fixed seed yields the same keys on every run of the same runtime, so hashes are
			// reproducible.
			Random rnd=new Random(20061231);
			byte[] buf=new byte[8];
			// One draw per key in a fixed order: 13*64 piece keys, 16 castle keys, 8 file keys,
			// then the side key.
			for(int i=0;i<13*64+16+8+1;i++)
			{
				rnd.NextBytes(buf);
				ulong z=BitConverter.ToUInt64(buf, 0);
				if(i<13*64) zPiece[i/64, i%64]=z;
				else if(i<13*64+16) zCastle[i-13*64]=z;
				else if(i<13*64+24) zEp[i-13*64-16]=z;
				else zSide=z;
			}
		}

		static bool onBoard(int r, int c)
		{
			return r>=0 && r<8 && c>=0 && c<8;
		}

		public Engine()
		{
			init(null);
		}

		public static string squareName(int sq)
		{
			// Example: sq 12 is row 1, col 4, giving "e2".
			return ""+(char)('a'+(sq&7))+(char)('1'+(sq>>3));
		}

		static int parseSquare(string s, int pos)
		{
			if(s.Length<pos+2 || s[pos]<'a' || s[pos]>'h' || s[pos+1]<'1' || s[pos+1]>'8')
				return -1;
			// Example: "e2" at pos 0 gives ('2'-'1')*8 + ('e'-'a') = 12.
			return (s[pos+1]-'1')*8+s[pos]-'a';
		}

		static int moveFrom(int m) { return m&63; }
		static int moveTo(int m) { return (m>>6)&63; }
		static int movePromo(int m) { return (m>>12)&7; }
		/// <summary>
		/// Maps side 1 to 1 and -1 to 0, the index into kingSq.
		/// </summary>
		static int sideIdx(int s) { return (s+1)>>1; }

		/// <summary>
		/// Copies position and undo history up to hply, so repetition counting continues on the
		/// copy; the arrays are replaced by larger ones when the source's are bigger.
		/// </summary>
		public void copyFrom(Engine e)
		{
			Array.Copy(e.b, b, 64);
			side=e.side; castle=e.castle; ep=e.ep; halfmove=e.halfmove; fullmove=e.fullmove;
			kingSq[0]=e.kingSq[0]; kingSq[1]=e.kingSq[1];
			hash=e.hash; hply=e.hply;
			if(hashHist.Length<e.hashHist.Length)
			{
				hashHist=new ulong[e.hashHist.Length];
				undoCap=new int[e.hashHist.Length];
				undoState=new int[e.hashHist.Length];
			}
			Array.Copy(e.hashHist, hashHist, hply);
			Array.Copy(e.undoCap, undoCap, hply);
			Array.Copy(e.undoState, undoState, hply);
		}

		#region position
		public PieceEnum getPieceAt(int col, int row)
		{
			return (PieceEnum)b[row*8+col];
		}

		public void setPieceAt(int col, int row, PieceEnum p)
		{
			b[row*8+col]=(int)p;
			// The hash and king squares are rebuilt from scratch after a direct edit, since no
			// make/unmake update covers it.
			computeHash();
		}

		public ColorEnum SideToMove
		{
			get { return (ColorEnum)side; }
			set { side=(int)value; computeHash(); }
		}

		public int MoveNumber
		{
			get { return fullmove; }
			set { fullmove=value; }
		}

		void computeHash()
		{
			// The side key is present only when Black is to move.
			hash=side==1 ? 0 : zSide;
			for(int sq=0;sq<64;sq++)
			{
				if(b[sq]!=0)
					hash^=zPiece[b[sq]+6, sq];
				// Finding the kings here keeps kingSq right after parseFen and setPieceAt.
				if(b[sq]==6) kingSq[1]=sq;
				if(b[sq]==-6) kingSq[0]=sq;
			}
			hash^=zCastle[castle];
			if(ep>=0)
				hash^=zEp[ep&7];
		}

		/// <summary>
		/// null gives the start position, "" an empty board with White to move, anything else is
		/// read as FEN. A malformed FEN or an impossible position (not one king a side, a pawn on
		/// the first or last rank, the side not to move in check) throws ChessException and leaves
		/// the position as it was.
		/// </summary>
		public void init(string fen)
		{
			if(fen==null)
				fen=StartFen;
			// parseFen writes b and kingSq in place, so those arrays are cloned rather than shared
			// with the saved copy.
			Engine save=(Engine)MemberwiseClone();
			save.b=(int[])b.Clone();
			save.kingSq=(int[])kingSq.Clone();
			try
			{
				parseFen(fen);
			}
			catch(Exception)
			{
				// Any failure, including a FormatException from int.Parse on the counters,
				// restores the old fields and surfaces as ChessException.
				b=save.b; kingSq=save.kingSq;
				side=save.side; castle=save.castle; ep=save.ep; halfmove=save.halfmove; fullmove=save.fullmove;
				hash=save.hash; hply=save.hply;
				throw new ChessException();
			}
		}

		void parseFen(string fen)
		{
			Array.Clear(b, 0, 64);
			// Missing FEN fields keep these defaults: White to move, no rights, no en passant,
			// counters 0 and 1.
			side=1; castle=0; ep=-1; halfmove=0; fullmove=1; hply=0;
			string[] parts=fen.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			// Only "" or whitespace lands here: an empty board, hashed, with no king check.
			if(parts.Length==0)
			{
				computeHash();
				return;
			}
			string[] rows=parts[0].Split('/');
			if(rows.Length!=8)
				throw new ChessException();
			for(int r=0;r<8;r++)
			{
				int c=0;
				// FEN lists rank 8 first, so rows[7-r] is rank r+1.
				foreach(char ch in rows[7-r])
				{
					if(ch>='1' && ch<='8')
						c+=ch-'0';
					else
					{
						int t=PieceChars.IndexOf(char.ToUpper(ch));
						// t below 1 is an unknown letter; c above 7 means the rank already holds
						// eight squares.
						if(t<1 || c>7)
							throw new ChessException();
						b[r*8+c++]=char.IsUpper(ch) ? t : -t;
					}
				}
				if(c!=8)
					throw new ChessException();
			}
			if(parts.Length>1)
			{
				if(parts[1]!="w" && parts[1]!="b")
					throw new ChessException();
				side=parts[1]=="w" ? 1 : -1;
			}
			if(parts.Length>2 && parts[2]!="-")
			{
				foreach(char ch in parts[2])
				{
					int f="KQkq".IndexOf(ch);
					if(f<0)
						throw new ChessException();
					castle|=1<<f;
				}
			}
			if(parts.Length>3 && parts[3]!="-")
			{
				ep=parseSquare(parts[3], 0);
				if(ep<0)
					throw new ChessException();
				// The square is kept only on rank 6 with White to move or rank 3 with Black to
				// move; otherwise it is silently dropped, e.g. "e3" with Black to move is 20, and
				// 20>>3 is 2, so it stays.
				if((ep>>3)!=(side==1 ? 5 : 2))
					ep=-1;
			}
			if(parts.Length>4)
				halfmove=int.Parse(parts[4]);
			// Move numbers below 1 are raised to 1.
			if(parts.Length>5)
				fullmove=Math.Max(1, int.Parse(parts[5]));
			int wk=0, bk=0;
			for(int sq=0;sq<64;sq++)
			{
				if(b[sq]==6) wk++;
				if(b[sq]==-6) bk++;
				if(Math.Abs(b[sq])==1 && (sq<8 || sq>=56))
					throw new ChessException();
			}
			if(wk!=1 || bk!=1)
				throw new ChessException();
			// Rights the pieces no longer allow are dropped.
			if(b[4]!=6) castle&=~3;
			if(b[7]!=4) castle&=~1;
			if(b[0]!=4) castle&=~2;
			if(b[60]!=-6) castle&=~12;
			if(b[63]!=-4) castle&=~4;
			if(b[56]!=-4) castle&=~8;
			computeHash();
			// The side that just moved must not have left its king attacked, else the position
			// could not arise.
			if(isAttacked(kingSq[sideIdx(-side)], side))
				throw new ChessException();
		}

		public string getFenString()
		{
			StringBuilder sb=new StringBuilder();
			for(int r=7;r>=0;r--)
			{
				int empty=0;
				for(int c=0;c<8;c++)
				{
					int p=b[r*8+c];
					if(p==0)
					{
						empty++;
						continue;
					}
					if(empty>0)
						sb.Append(empty);
					empty=0;
					// Empty runs are flushed before each piece and at the end of a rank, so eight
					// empty squares become "8".
					char ch=PieceChars[Math.Abs(p)];
					sb.Append(p>0 ? ch : char.ToLower(ch));
				}
				if(empty>0)
					sb.Append(empty);
				if(r>0)
					sb.Append('/');
			}
			sb.Append(side==1 ? " w " : " b ");
			string cs="";
			for(int f=0;f<4;f++)
				if((castle&(1<<f))!=0)
					cs+="KQkq"[f];
			sb.Append(cs.Length==0 ? "-" : cs);
			sb.Append(' ').Append(ep<0 ? "-" : squareName(ep));
			sb.Append(' ').Append(halfmove).Append(' ').Append(fullmove);
			return sb.ToString();
		}
		#endregion

		#region rules
		bool isAttacked(int sq, int by)
		{
			int r=sq>>3, c=sq&7;
			// A white pawn attacks sq from one rank below, at sq-9 (file to the left) and sq-7
			// (file to the right); the column checks stop wrap-around across the board edge.
			if(by==1 && r>0)
			{
				if(c>0 && b[sq-9]==1) return true;
				if(c<7 && b[sq-7]==1) return true;
			}
			if(by==-1 && r<7)
			{
				if(c>0 && b[sq+7]==-1) return true;
				if(c<7 && b[sq+9]==-1) return true;
			}
			foreach(int t in knightTargets[sq])
				if(b[t]==2*by) return true;
			foreach(int t in kingTargets[sq])
				if(b[t]==6*by) return true;
			for(int d=0;d<8;d++)
			{
				foreach(int t in rays[sq][d])
				{
					int p=b[t];
					if(p==0)
						continue;
					// On the first piece met along a ray, a queen always attacks, a rook only on
					// directions 0..3 and a bishop only on 4..7; any other piece blocks the ray.
					if(p==5*by || p==(d<4 ? 4 : 3)*by)
						return true;
					break;
				}
			}
			return false;
		}

		public bool isInCheck()
		{
			return isAttacked(kingSq[sideIdx(side)], -side);
		}

		/// <summary>
		/// True when the side that just moved left its king attacked.
		/// </summary>
		bool leftInCheck()
		{
			return isAttacked(kingSq[sideIdx(-side)], side);
		}

		static void addMove(int[] list, ref int n, int from, int to, int promo)
		{
			list[n++]=from|(to<<6)|(promo<<12);
		}

		/// <summary>
		/// A move onto the first or last rank becomes four moves, promoting to queen, rook, bishop
		/// and knight in that order.
		/// </summary>
		void addPawnMove(int[] list, ref int n, int from, int to)
		{
			if(to<8 || to>=56)
			{
				for(int pr=5;pr>=2;pr--)
					addMove(list, ref n, from, to, pr);
			}
			else
				addMove(list, ref n, from, to, 0);
		}

		/// <summary>
		/// Pseudo-legal moves into list (256 entries are enough); fCaptures gives only captures
		/// and promotions.
		/// </summary>
		int generate(int[] list, bool fCaptures)
		{
			int n=0;
			for(int from=0;from<64;from++)
			{
				int p=b[from]*side;
				if(p<=0)
					continue;
				int c=from&7;
				switch(p)
				{
					case 1:
						int fwd=from+8*side;
						// In captures-only mode a push is kept only when it promotes; double steps
						// need both squares empty and start from the pawn's second rank.
						if(b[fwd]==0 && (!fCaptures || fwd<8 || fwd>=56))
						{
							addPawnMove(list, ref n, from, fwd);
							int r=from>>3;
							if(!fCaptures && (side==1 ? r==1 : r==6) && b[fwd+8*side]==0)
								addMove(list, ref n, from, fwd+8*side, 0);
						}
						for(int dc=-1;dc<=1;dc+=2)
						{
							if(c+dc<0 || c+dc>7)
								continue;
							int to=fwd+dc;
							// b[to]*side<0 means an enemy piece; to==ep adds the en passant
							// capture onto the empty square.
							if(b[to]*side<0 || to==ep)
								addPawnMove(list, ref n, from, to);
						}
						break;
					case 2:
					case 6:
						foreach(int to in (p==2 ? knightTargets : kingTargets)[from])
							if(b[to]*side<=0 && (!fCaptures || b[to]!=0))
								addMove(list, ref n, from, to, 0);
						break;
					default:
						// Bishops scan directions 4..7, rooks 0..3, queens all eight; a ray stops
						// at an own piece and after the first enemy piece.
						for(int d=(p==3 ? 4 : 0);d<(p==4 ? 4 : 8);d++)
						{
							foreach(int to in rays[from][d])
							{
								if(b[to]*side>0)
									break;
								if(!fCaptures || b[to]!=0)
									addMove(list, ref n, from, to, 0);
								if(b[to]!=0)
									break;
							}
						}
						break;
				}
			}
			if(!fCaptures)
			{
				int k=side==1 ? 4 : 60;
				int rights=side==1 ? castle : castle>>2;
				// Castling requires a right, the king on its home square and not in check; each
				// side then needs empty squares between king and rook, that rook in its corner,
				// and the two squares the king crosses free of attack.
				if((rights&3)!=0 && b[k]==6*side && !isAttacked(k, -side))
				{
					if((rights&1)!=0 && b[k+1]==0 && b[k+2]==0 && b[k+3]==4*side && !isAttacked(k+1, -side) && !isAttacked(k+2, -side))
						addMove(list, ref n, k, k+2, 0);
					if((rights&2)!=0 && b[k-1]==0 && b[k-2]==0 && b[k-3]==0 && b[k-4]==4*side && !isAttacked(k-1, -side) && !isAttacked(k-2, -side))
						addMove(list, ref n, k, k-2, 0);
				}
			}
			return n;
		}

		void makeMove(int m)
		{
			int from=moveFrom(m), to=moveTo(m), promo=movePromo(m);
			int p=b[from];
			int capSq=to;
			// En passant removes the pawn behind the target: a white pawn taking on d6 (43)
			// removes the pawn on d5 (35).
			if(Math.Abs(p)==1 && to==ep)
				capSq=to-8*side;
			int cap=b[capSq];
			if(hply>=hashHist.Length)
			{
				Array.Resize(ref hashHist, hply*2);
				Array.Resize(ref undoCap, hply*2);
				Array.Resize(ref undoState, hply*2);
			}
			hashHist[hply]=hash;
			undoCap[hply]=cap;
			// Packs castle in bits 0..3, ep+1 in bits 4..10 and halfmove from bit 11; e.g. castle
			// 15, no ep, halfmove 3 gives 15 + 3*2048 = 6159.
			undoState[hply]=castle|((ep+1)<<4)|(halfmove<<11);
			hply++;

			hash^=zPiece[p+6, from];
			if(cap!=0)
			{
				hash^=zPiece[cap+6, capSq];
				b[capSq]=0;
			}
			b[from]=0;
			b[to]=promo!=0 ? promo*side : p;
			hash^=zPiece[b[to]+6, to];
			if(Math.Abs(p)==6)
			{
				kingSq[sideIdx(side)]=to;
				if(Math.Abs(to-from)==2)
				{
					// The rook comes from h-file (from+3) or a-file (from-4) and lands between the
					// king's squares: e1 to g1 puts it on (4+6)/2 = 5, f1.
					int rf=to>from ? from+3 : from-4, rt=(from+to)/2;
					b[rt]=b[rf];
					b[rf]=0;
					hash^=zPiece[b[rt]+6, rf]^zPiece[b[rt]+6, rt];
				}
			}
			// The old castle key is XORed out and the new one in, as the key covers the whole
			// mask.
			hash^=zCastle[castle];
			castle&=castleMask[from]&castleMask[to];
			hash^=zCastle[castle];
			if(ep>=0)
				hash^=zEp[ep&7];
			ep=-1;
			if(Math.Abs(p)==1 && Math.Abs(to-from)==16)
			{
				ep=(from+to)/2;
				hash^=zEp[ep&7];
			}
			// Pawn moves and captures reset the fifty-move counter; fullmove advances only after
			// Black moves.
			halfmove=(Math.Abs(p)==1 || cap!=0) ? 0 : halfmove+1;
			if(side==-1)
				fullmove++;
			side=-side;
			hash^=zSide;
		}

		void unmakeMove(int m)
		{
			int from=moveFrom(m), to=moveTo(m), promo=movePromo(m);
			side=-side;
			if(side==-1)
				fullmove--;
			hply--;
			// The hash is restored from history rather than recomputed.
			hash=hashHist[hply];
			int st=undoState[hply];
			castle=st&15;
			ep=((st>>4)&127)-1;
			halfmove=st>>11;
			// After a promotion the piece on to is the promoted one, so a pawn of the mover's
			// colour is put back instead.
			int p=promo!=0 ? side : b[to];
			b[from]=p;
			b[to]=0;
			// ep has already been restored, so an en passant capture is recognised and its pawn
			// returns behind the target; otherwise the captured value, 0 if none, goes back on to.
			int capSq=(Math.Abs(p)==1 && to==ep) ? to-8*side : to;
			b[capSq]=undoCap[hply];
			if(Math.Abs(p)==6)
			{
				kingSq[sideIdx(side)]=from;
				if(Math.Abs(to-from)==2)
				{
					int rf=to>from ? from+3 : from-4, rt=(from+to)/2;
					b[rf]=b[rt];
					b[rt]=0;
				}
			}
		}

		/// <summary>
		/// Makes m unless it leaves the king attacked.
		/// </summary>
		bool tryMove(int m)
		{
			makeMove(m);
			if(!leftInCheck())
				return true;
			unmakeMove(m);
			return false;
		}

		/// <summary>
		/// Kept moves are compacted to the front of the list in place, which is safe since the
		/// write index never passes the read index.
		/// </summary>
		int[] legalMoves()
		{
			int[] list=new int[256];
			int n=generate(list, false);
			int k=0;
			for(int i=0;i<n;i++)
			{
				if(tryMove(list[i]))
				{
					list[k++]=list[i];
					unmakeMove(list[i]);
				}
			}
			Array.Resize(ref list, k);
			return list;
		}

		/// <summary>
		/// Counts leaf positions of the legal move tree to the given depth; depth 0 counts 1.
		/// </summary>
		internal long perft(int depth)
		{
			if(depth==0)
				return 1;
			long n=0;
			foreach(int m in legalMoves())
			{
				makeMove(m);
				n+=perft(depth-1);
				unmakeMove(m);
			}
			return n;
		}

		/// <summary>
		/// How often the position occurred before, since the last capture or pawn move.
		/// </summary>
		int repetitions()
		{
			int n=0;
			// Steps back two plies at a time, to positions with the same side to move, and no
			// further than halfmove, since a pawn move or capture rules out any earlier repeat.
			for(int i=hply-2;i>=0 && i>=hply-halfmove;i-=2)
				if(hashHist[i]==hash)
					n++;
			return n;
		}

		bool insufficientMaterial()
		{
			int minors=0, bishopColors=0;
			for(int sq=0;sq<64;sq++)
			{
				int t=Math.Abs(b[sq]);
				if(t==1 || t==4 || t==5)
					return false;
				if(t==2 || t==3)
					minors++;
				if(t==3)
					bishopColors|=1<<(((sq>>3)+(sq&7))&1);
			}
			// True with at most one knight or bishop; else true only when every minor is a bishop
			// and all stand on one square colour. Two knights give minors 2 but countType(3) 0, so
			// false.
			return minors<=1 || (bishopColors!=3 && minors==countType(3));
		}

		int countType(int t)
		{
			int n=0;
			for(int sq=0;sq<64;sq++)
				if(Math.Abs(b[sq])==t)
					n++;
			return n;
		}

		public GameEndStatus getEndStatus()
		{
			// Mate and stalemate are tested first, so they take precedence over the fifty-move and
			// repetition draws.
			if(legalMoves().Length==0)
				return isInCheck() ? GameEndStatus.Checkmate : GameEndStatus.Stalemate;
			if(halfmove>=100)
				return GameEndStatus.FiftyMoves;
			// Two earlier occurrences make the current one the third.
			if(repetitions()>=2)
				return GameEndStatus.Repetition;
			if(insufficientMaterial())
				return GameEndStatus.Material;
			return GameEndStatus.None;
		}
		#endregion

		#region moves as text
		static string uci(int m)
		{
			return new FromTo(moveFrom(m), moveTo(m), (PieceEnum)movePromo(m)).ToString();
		}

		/// <summary>
		/// The legal move ft names, or 0.
		/// </summary>
		int findLegal(FromTo ft)
		{
			// 0 serves as "none" because move 0, a1 to a1 with no promotion, is never generated.
			if(ft==null)
				return 0;
			foreach(int m in legalMoves())
				if(moveFrom(m)==ft.From && moveTo(m)==ft.To && movePromo(m)==Math.Abs((int)ft.Promote))
					return m;
			return 0;
		}

		/// <summary>
		/// A move in UCI notation ("e2e4", "e7e8q"), or null when it is not one.
		/// </summary>
		public static FromTo parseUci(string s)
		{
			if(s==null || (s.Length!=4 && s.Length!=5))
				return null;
			int from=parseSquare(s, 0), to=parseSquare(s, 2);
			// The letter's index equals the piece type, n 2 to q 5, matching the promotion field
			// of a move int.
			int promo=s.Length==5 ? " pnbrq".IndexOf(char.ToLower(s[4])) : 0;
			if(from<0 || to<0 || promo<0)
				return null;
			return new FromTo(from, to, (PieceEnum)promo);
		}

		public bool checkAndMakeMove(FromTo ft)
		{
			int m=findLegal(ft);
			if(m==0)
				return false;
			makeMove(m);
			return true;
		}

		/// <summary>
		/// True when ft moves a pawn to the last rank without a promotion piece.
		/// </summary>
		public bool needsPromotion(FromTo ft)
		{
			return ft!=null && Math.Abs(b[ft.From])==1 && (ft.To<8 || ft.To>=56) && ft.Promote==PieceEnum.UNKNOWN;
		}

		string toSan(int m, int[] legal)
		{
			int from=moveFrom(m), to=moveTo(m), promo=movePromo(m);
			int p=Math.Abs(b[from]);
			string s;
			// A king moving two files is castling and is written without squares.
			if(p==6 && Math.Abs(to-from)==2)
				s=to>from ? "O-O" : "O-O-O";
			else
			{
				bool cap=b[to]!=0 || (p==1 && to==ep);
				s="";
				if(p==1)
				{
					if(cap)
						s+=squareName(from)[0];
				}
				else
				{
					s+=PieceChars[p];
					bool ambig=false, sameFile=false, sameRank=false;
					foreach(int o in legal)
					{
						int of=moveFrom(o);
						if(o==m || moveTo(o)!=to || b[of]!=b[from])
							continue;
						ambig=true;
						sameFile|=(of&7)==(from&7);
						sameRank|=(of>>3)==(from>>3);
					}
					// With another same-type piece reaching to, the file is added unless one
					// shares the file and none the rank, and the rank is added when one shares the
					// file. Knights b1 and f1 to d2 give "Nbd2"; rooks a1 and a5 to a3 give
					// "R1a3".
					if(ambig && (!sameFile || sameRank))
						s+=squareName(from)[0];
					if(ambig && sameFile)
						s+=squareName(from)[1];
				}
				if(cap)
					s+="x";
				s+=squareName(to);
				if(promo!=0)
					s+="="+PieceChars[promo];
			}
			// The check or mate mark needs the position after the move, so it is made and taken
			// back.
			makeMove(m);
			if(isInCheck())
				s+=legalMoves().Length==0 ? "#" : "+";
			unmakeMove(m);
			return s;
		}

		/// <summary>
		/// SAN of a UCI move in this position, e.g. "e7e8q" gives "e8=Q+". A move that is not
		/// legal here comes back as it was given.
		/// </summary>
		public string convertMoveToSan(string uciMove)
		{
			int m=findLegal(parseUci(uciMove));
			if(m==0)
				return uciMove;
			return toSan(m, legalMoves());
		}

		/// <summary>
		/// A line of UCI moves in SAN with move numbers: "12.Nf3 Nc6 13.Bb5", or "12...Nc6 13.Bb5"
		/// when Black is to move. It ends before the first move that is not legal.
		/// </summary>
		public string convertPVSToSan(string pv, int moveNumber)
		{
			// Works on a copy so the shown position and its undo stack stay untouched.
			Engine e=new Engine();
			e.copyFrom(this);
			StringBuilder sb=new StringBuilder();
			bool first=true;
			foreach(string mv in pv.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			{
				int m=e.findLegal(parseUci(mv));
				if(m==0)
					break;
				if(sb.Length>0)
					sb.Append(' ');
				// Numbers precede each White move; Black's first move gets "n..." only when it
				// opens the line.
				if(e.side==1)
					sb.Append(moveNumber).Append('.');
				else if(first)
					sb.Append(moveNumber).Append("...");
				sb.Append(e.toSan(m, e.legalMoves()));
				e.makeMove(m);
				if(e.side==1)
					moveNumber++;
				first=false;
			}
			return sb.ToString();
		}

		/// <summary>
		/// The legal move that SAN names ("Nbd7", "exd5", "e8=Q+", "O-O"; +, #, ! and ? marks
		/// are ignored), or null.
		/// </summary>
		public FromTo san2Move(string san)
		{
			if(san==null)
				return null;
			// Once "x", "-" and "=" are gone, "exd5" becomes "ed5", "e8=Q" becomes "e8Q" and "O-O"
			// becomes "OO".
			string s=san.TrimEnd('+', '#', '!', '?').Replace("x", "").Replace("-", "").Replace("=", "");
			int[] legal=legalMoves();
			if(s=="OO" || s=="00" || s=="OOO" || s=="000")
			{
				foreach(int m in legal)
					if(Math.Abs(b[moveFrom(m)])==6 && moveTo(m)-moveFrom(m)==(s.Length==2 ? 2 : -2))
						return new FromTo(moveFrom(m), moveTo(m), PieceEnum.UNKNOWN);
				return null;
			}
			if(s.Length<2)
				return null;
			int piece=1;
			// Only capital letters name a piece, so a lowercase "b" is read as the b-file of a
			// pawn move.
			if("NBRQK".IndexOf(s[0])>=0)
			{
				piece=PieceChars.IndexOf(s[0]);
				s=s.Substring(1);
			}
			int promo=0;
			// A trailing piece letter, either case, is a promotion only for pawn moves.
			if(s.Length>0 && "NBRQ".IndexOf(char.ToUpper(s[s.Length-1]))>=0 && piece==1)
			{
				promo=PieceChars.IndexOf(char.ToUpper(s[s.Length-1]));
				s=s.Substring(0, s.Length-1);
			}
			int to=parseSquare(s, s.Length-2);
			if(to<0)
				return null;
			// Whatever precedes the target square must all appear in the from square's name, so
			// "Nbd7" keeps only the knight on the b-file.
			string dis=s.Substring(0, s.Length-2);
			int found=0;
			foreach(int m in legal)
			{
				int from=moveFrom(m);
				if(moveTo(m)!=to || Math.Abs(b[from])!=piece || movePromo(m)!=promo)
					continue;
				string fs=squareName(from);
				bool fit=true;
				foreach(char ch in dis)
					fit&=fs.IndexOf(ch)>=0;
				if(!fit)
					continue;
				// A second match means the SAN was ambiguous, and null is returned.
				if(found!=0)
					return null;
				found=m;
			}
			return found==0 ? null : new FromTo(moveFrom(found), moveTo(found), (PieceEnum)promo);
		}
		#endregion
	}
}
