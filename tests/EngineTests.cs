/*
 * Tests Engine through its public calls: perft counts, FEN in and out, SAN in and out, end-of-game
 * status, and the search's scores and lines. Each test builds its own Engine, usually from a FEN,
 * and reuses it through init.
 */
using System;
using brivalio.engine;
using Xunit;

namespace brivalio.tests
{
	public class EngineTests
	{
		/// <summary>
		/// init throws ChessException on an impossible position, as the theory shows.
		/// </summary>
		static Engine fen(string f)
		{
			Engine e=new Engine();
			e.init(f);
			return e;
		}

		[Fact]
		public void PerftFromStart()
		{
			Engine e=new Engine();
			// The widely used reference counts for the starting position.
			Assert.Equal(20, e.perft(1));
			Assert.Equal(400, e.perft(2));
			Assert.Equal(8902, e.perft(3));
		}

		[Fact]
		public void PerftWithCastlingEnPassantPromotion()
		{
			// Positions rich in castling, en passant and promotion; the counts are their usual
			// reference values.
			Engine e=fen("r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1");
			Assert.Equal(48, e.perft(1));
			Assert.Equal(2039, e.perft(2));
			Assert.Equal(97862, e.perft(3));
			e.init("n1n5/PPPk4/8/8/8/8/4Kppp/5N1N b - - 0 1");
			Assert.Equal(9483, e.perft(3));
			e.init("8/2p5/3p4/KP5r/1R3p1k/8/4P1P1/8 w - - 0 1");
			Assert.Equal(2812, e.perft(3));
		}

		[Fact]
		public void FenInAndOut()
		{
			string f="r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R b Kq a3 3 17";
			Engine e=fen(f);
			Assert.Equal(f, e.getFenString());
			// Arguments are file then rank from 0, so (4,6) is e7, which holds the q.
			Assert.Equal(PieceEnum.BLACK_QUEEN, e.getPieceAt(4, 6));
			Assert.Equal(ColorEnum.BLACK, e.SideToMove);
			Assert.Equal(Engine.StartFen, new Engine().getFenString());
			// An empty string gives an empty board, while "xyz" throws.
			e.init("");
			Assert.Equal("8/8/8/8/8/8/8/8 w - - 0 1", e.getFenString());
			e.setPieceAt(4, 0, PieceEnum.WHITE_KING);
			Assert.Equal("8/8/8/8/8/8/8/4K3 w - - 0 1", e.getFenString());
		}

		/// <summary>
		/// In turn: unreadable, a bad side letter, two white kings, no black king, a pawn on the
		/// eighth rank, and the side not to move in check.
		/// </summary>
		[Theory]
		[InlineData("xyz")]
		[InlineData("4k3/8/8/8/8/8/8/4K3 x - - 0 1")]
		[InlineData("4k3/8/8/8/8/8/8/3KK3 w - - 0 1")]
		[InlineData("8/8/8/8/8/8/8/4K3 w - - 0 1")]
		[InlineData("4k2P/8/8/8/8/8/8/4K3 w - - 0 1")]
		[InlineData("4k3/8/8/8/8/8/8/r3K3 b - - 0 1")]
		public void ImpossiblePositionThrowsAndKeepsThePosition(string f)
		{
			Engine e=new Engine();
			Assert.Throws<ChessException>(() => e.init(f));
			Assert.Equal(Engine.StartFen, e.getFenString());
		}

		[Fact]
		public void CastlingRightsFollowThePieces()
		{
			Engine e=fen("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1");
			Assert.True(e.checkAndMakeMove(e.san2Move("Rh2")));
			// Moving the h1 rook drops K; the quiet move raises the halfmove clock to 1.
			Assert.Equal("r3k2r/8/8/8/8/8/7R/R3K3 b Qkq - 1 1", e.getFenString());
			Assert.True(e.checkAndMakeMove(e.san2Move("O-O-O")));
			Assert.Equal("2kr3r/8/8/8/8/8/7R/R3K3 w Q - 2 2", e.getFenString());
			// No castling through an attacked square.
			e.init("4k3/8/8/8/8/8/8/R3K2r w Q - 0 1");
			Assert.Null(e.san2Move("O-O-O"));
		}

		[Fact]
		public void SanOut()
		{
			Assert.Equal("e4", new Engine().convertMoveToSan("e2e4"));
			Assert.Equal("e8=Q+", fen("8/4P3/8/8/k7/8/8/4K3 w - - 0 1").convertMoveToSan("e7e8q"));
			Engine e=fen("4k3/8/8/R7/8/8/8/RN2KN2 w - - 0 1");
			// Both knights reach d2, so the file tells them apart; the a1 and a5 rooks share a
			// file, so a1a3 needs the rank.
			Assert.Equal("Nbd2", e.convertMoveToSan("b1d2"));
			Assert.Equal("Nfd2", e.convertMoveToSan("f1d2"));
			Assert.Equal("R1a3", e.convertMoveToSan("a1a3"));
			e=fen("6k1/5ppp/8/8/8/8/8/R3K2R w KQ - 0 1");
			Assert.Equal("O-O", e.convertMoveToSan("e1g1"));
			// The f7, g7 and h7 pawns box the king in.
			Assert.Equal("Ra8#", e.convertMoveToSan("a1a8"));
			// An illegal move comes back in its UCI text.
			Assert.Equal("e1e5", e.convertMoveToSan("e1e5"));
			Assert.Equal("", e.convertMoveToSan(""));
			e=fen("rnbqkbnr/ppp1p1pp/8/3pPp2/8/8/PPPP1PPP/RNBQKBNR w KQkq f6 0 3");
			Assert.Equal("exf6", e.convertMoveToSan("e5f6"));
			// Numbering starts at the given move number; with black to move the first number takes
			// "...", and "zz" is left out.
			Assert.Equal("3.exf6 e6 4.Nf3", e.convertPVSToSan("e5f6 e7e6 g1f3", 3));
			e.checkAndMakeMove(e.san2Move("Nf3"));
			Assert.Equal("3...e6 4.d4", e.convertPVSToSan("e7e6 d2d4 zz", 3));
		}

		[Fact]
		public void SanIn()
		{
			Engine e=fen("4k3/4P3/8/3p4/4P3/8/8/RN2KN2 w - - 0 1");
			// "!?" is ignored; Nd2 is ambiguous, e8 is blocked by the black king, and white has no
			// queen.
			Assert.Equal("e4d5", e.san2Move("exd5!?").ToString());
			Assert.Equal("b1d2", e.san2Move("Nbd2").ToString());
			Assert.Null(e.san2Move("Nd2"));
			Assert.Null(e.san2Move("e8=Q"));
			Assert.Null(e.san2Move("Qd4"));
			Assert.False(e.checkAndMakeMove(null));
			e=fen("8/4P3/8/8/k7/8/8/4K3 w - - 0 1");
			Assert.Equal("e7e8n", e.san2Move("e8=N+").ToString());
			Assert.True(e.checkAndMakeMove(e.san2Move("e8Q")));
			Assert.Equal(PieceEnum.WHITE_QUEEN, e.getPieceAt(4, 7));
		}

		/// <summary>
		/// A lone bishop, or bishops on squares of one colour (b7 and b1), is insufficient
		/// material; bishops of opposite colours or two knights are not.
		/// </summary>
		[Theory]
		[InlineData("7k/6Q1/6K1/8/8/8/8/8 b - - 0 1", GameEndStatus.Checkmate)]
		[InlineData("7k/5Q2/6K1/8/8/8/8/8 b - - 0 1", GameEndStatus.Stalemate)]
		[InlineData("7k/8/6K1/8/8/8/8/R7 b - - 100 80", GameEndStatus.FiftyMoves)]
		[InlineData("7k/8/6K1/8/8/8/8/B7 b - - 0 1", GameEndStatus.Material)]
		[InlineData("7k/1b6/6K1/8/8/8/8/1B6 b - - 0 1", GameEndStatus.Material)]
		[InlineData("7k/b7/6K1/8/8/8/8/1B6 b - - 0 1", GameEndStatus.None)]
		[InlineData("7k/8/6K1/8/8/8/8/NN6 b - - 0 1", GameEndStatus.None)]
		public void EndOfGame(string f, GameEndStatus st)
		{
			Assert.Equal(st, fen(f).getEndStatus());
		}

		[Fact]
		public void ThreefoldRepetition()
		{
			Engine e=new Engine();
			// The start position occurs again after each fourth move, for the third time only
			// after the last Ng8.
			foreach(string m in "Nf3 Nf6 Ng1 Ng8 Nf3 Nf6 Ng1".Split(' '))
				Assert.True(e.checkAndMakeMove(e.san2Move(m)));
			Assert.Equal(GameEndStatus.None, e.getEndStatus());
			e.checkAndMakeMove(e.san2Move("Ng8"));
			Assert.Equal(GameEndStatus.Repetition, e.getEndStatus());
		}

		[Fact]
		public void FindsMateInTwoAndTakesAHangingQueen()
		{
			Engine e=fen("k7/8/2K5/8/8/8/8/7R w - - 0 1");
			MoveRecorder mr=new MoveRecorder();
			e.think(null, 6, 1, new EngineParameter(), mr);
			// Mate at ply 3 scores MATE-3, which formatValue turns into (3+1)/2=2 moves.
			Assert.Equal("#2", PieceHelper.formatValue(mr.getMoveList()[0].Val, false));
			e=fen("4k3/8/8/3q4/8/8/3R4/4K3 w - - 0 1");
			mr=new MoveRecorder();
			e.think(null, 4, 1, new EngineParameter(), mr);
			// The d2 rook takes the undefended queen on d5.
			Assert.StartsWith("d2d5", mr.getMoveList()[0].PV);
			Assert.Equal("+0.35", PieceHelper.formatValue(35, false));
			Assert.Equal("-1.20", PieceHelper.formatValue(-120, false));
		}

		[Fact]
		public void KeepsTheBestLinesInOrder()
		{
			Engine e=new Engine();
			MoveRecorder mr=new MoveRecorder();
			// Depth 3 from the start with three lines: they come back best first, with different
			// first moves, the best three moves long.
			e.think(null, 3, 3, new EngineParameter(), mr);
			Assert.Equal(3, e.ReachedPly);
			RecordedMove[] rm=mr.getMoveList();
			Assert.Equal(3, rm.Length);
			Assert.True(rm[0].Val>=rm[1].Val && rm[1].Val>=rm[2].Val);
			Assert.Equal(3, rm[0].PV.Split(' ').Length);
			Assert.NotEqual(rm[0].PV.Split(' ')[0], rm[1].PV.Split(' ')[0]);

			// Blunder mode: the root scores carry up to EasyValue centipawns of noise.
			EngineParameter ep=new EngineParameter();
			ep.EasyMode=true;
			ep.EasyValue=300;
			bool noisy=false;
			for(int i=0;i<3;i++)
			{
				MoveRecorder nr=new MoveRecorder();
				new Engine().think(null, 3, 1, ep, nr);
				int v=nr.getMoveList()[0].Val;
				// Noise only adds, so the best noisy score lies between the plain best and 300
				// above it; three runs make an unchanged score every time unlikely.
				Assert.InRange(v, rm[0].Val, rm[0].Val+300);
				noisy|=v!=rm[0].Val;
			}
			Assert.True(noisy);
		}
	}
}
