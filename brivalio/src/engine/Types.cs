using System;
using System.Collections;

namespace brivalio.engine
{
	/// <summary>
	/// The side; the files spell it both ways, so both names stand for the same value.
	/// </summary>
	public enum ColorEnum
	{
		BLACK=-1, WHITE=1,
		Black=-1, White=1
	}

	/// <summary>
	/// White pieces positive, black negative; the absolute value 1..6 is the piece type and the
	/// column of its image in the skins. 0 is an empty square.
	/// </summary>
	public enum PieceEnum
	{
		UNKNOWN=0, Blank=0,
		WHITE_PAWN=1, WHITE_KNIGHT=2, WHITE_BISHOP=3, WHITE_ROOK=4, WHITE_QUEEN=5, WHITE_KING=6,
		BLACK_PAWN=-1, BLACK_KNIGHT=-2, BLACK_BISHOP=-3, BLACK_ROOK=-4, BLACK_QUEEN=-5, BLACK_KING=-6,
		Pawn=1, Knight=2, Bishop=3, Rook=4, Queen=5, King=6
	}

	public class PieceHelper
	{
		/// <summary>
		/// The piece type of p in the colour c, e.g. (BLACK, Queen) gives BLACK_QUEEN.
		/// </summary>
		public static PieceEnum getColoredPiece(ColorEnum c, PieceEnum p)
		{
			return (PieceEnum)((int)c*Math.Abs((int)p));
		}

		/// <summary>
		/// A score in centipawns as the PV lines show it: 35 gives "+0.35", a mate in 3 "#3".
		/// fShort drops the second decimal.
		/// </summary>
		public static string formatValue(int val, bool fShort)
		{
			if(Math.Abs(val)>Engine.MATE-Engine.MAXPLY)
			{
				int moves=(Engine.MATE-Math.Abs(val)+1)/2;
				return (val>0?"#":"-#")+moves;
			}
			string s=(Math.Abs(val)/100.0).ToString(fShort?"0.0":"0.00", System.Globalization.CultureInfo.InvariantCulture);
			return (val<0?"-":"+")+s;
		}
	}

	public class ColorAndBoardHelper
	{
		public static int color2Index(ColorEnum c)
		{
			return c==ColorEnum.BLACK ? 0 : 1;
		}
	}

	public class ChessException : Exception
	{
		public ChessException() : base("Invalid position")
		{
		}
		public ChessException(string msg) : base(msg)
		{
		}
	}

	/// <summary>
	/// One move: squares 0..63 (a1=0, h8=63) and the promotion piece type, UNKNOWN for none.
	/// </summary>
	public class FromTo
	{
		public int From;
		public int To;
		public PieceEnum Promote;

		public FromTo(int from, int to, PieceEnum promote)
		{
			From=from;
			To=to;
			Promote=promote;
		}

		public override bool Equals(object o)
		{
			FromTo ft=o as FromTo;
			return ft!=null && ft.From==From && ft.To==To && Math.Abs((int)ft.Promote)==Math.Abs((int)Promote);
		}

		public override int GetHashCode()
		{
			return From+64*To;
		}

		/// <summary>
		/// UCI notation, e.g. "e7e8q".
		/// </summary>
		public override string ToString()
		{
			return Engine.squareName(From)+Engine.squareName(To)+(Promote==PieceEnum.UNKNOWN ? "" : "" + " pnbrqk"[Math.Abs((int)Promote)]);
		}
	}

	public enum TimeControlTypeEnum
	{
		TIMEPERMOVE=0, MOVE=0, ControlledType=0,
		PLYCONTROLLER=1
	}

	/// <summary>
	/// The level: MoveTime milliseconds a move, or a fixed depth of SearchPly half-moves. It is
	/// saved with the options; the clock is private and not written.
	/// </summary>
	public class TimeControl
	{
		public int MoveTime=1000;
		public TimeControlTypeEnum Type=TimeControlTypeEnum.TIMEPERMOVE;
		public int SearchPly=4;
		private DateTime startTime=DateTime.Now;

		public void start(ColorEnum side, int moveNumber)
		{
			startTime=DateTime.Now;
		}

		public int MillisecondsSinceStart
		{
			get { return (int)(DateTime.Now-startTime).TotalMilliseconds; }
		}

		/// <summary>
		/// True while the search may go on. A fixed depth never runs out; the search stops at
		/// SearchPly itself.
		/// </summary>
		public bool timeControl(ref int nodes, ColorEnum side, int moveNumber)
		{
			if(Type==TimeControlTypeEnum.PLYCONTROLLER)
				return true;
			return MillisecondsSinceStart<MoveTime;
		}
	}

	public class EngineParameter
	{
		public int HashTableSizeKB=1024;
		/// <summary>
		/// "Computer blunders": root moves get random noise of up to EasyValue centipawns.
		/// </summary>
		public bool EasyMode=false;
		public int EasyValue=100;
		public int AnalyzePVCount=3;
	}

	public class RecordedMove
	{
		/// <summary>
		/// Centipawns for the side to move.
		/// </summary>
		public int Val;
		/// <summary>
		/// UCI moves separated by spaces.
		/// </summary>
		public string PV;

		public RecordedMove(int val, string pv)
		{
			Val=val;
			PV=pv;
		}
	}

	/// <summary>
	/// The best root lines of the running search, read from other threads.
	/// </summary>
	public class MoveRecorder
	{
		private ArrayList moves=new ArrayList();

		public RecordedMove[] getMoveList()
		{
			lock(moves)
			{
				return (RecordedMove[])moves.ToArray(typeof(RecordedMove));
			}
		}

		/// <summary>
		/// Enters the line of a root move, replacing the old line of the same move, and keeps the
		/// count best lines.
		/// </summary>
		internal void record(string move, int val, string pv, int count)
		{
			lock(moves)
			{
				remove(move);
				int i=0;
				while(i<moves.Count && ((RecordedMove)moves[i]).Val>=val)
					i++;
				moves.Insert(i, new RecordedMove(val, pv));
				if(moves.Count>count)
					moves.RemoveRange(count, moves.Count-count);
			}
		}

		internal void remove(string move)
		{
			lock(moves)
			{
				for(int i=0;i<moves.Count;i++)
					if((((RecordedMove)moves[i]).PV+" ").StartsWith(move+" "))
						moves.RemoveAt(i--);
			}
		}

		internal int Count
		{
			get { lock(moves) return moves.Count; }
		}
	}

	public enum GameEndStatus
	{
		None, Checkmate, Stalemate, FiftyMoves, Repetition, Material
	}

	public enum NotificationTypeEnum
	{
		INFO, SEARCH_IN_PROGRESS
	}
}
