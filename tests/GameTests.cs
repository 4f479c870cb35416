/*
 * Tests the game model: a move tree with variations built through move, undo, redo and jump,
 * promotion through a callback, end-of-game detection, engine searches on a background thread, and
 * writing games to a PGN database and reading them back. TestGame overrides the two notification
 * hooks so a test can count progress reports and block on an event until the search says it is
 * done. The play helper feeds moves given as from-to squares and asserts that each one is
 * accepted.
 */
using System;
using System.IO;
using System.Threading;
using brivalio.db;
using brivalio.engine;
using brivalio.pgn;
using Xunit;

namespace brivalio.tests
{
	/// <summary>
	/// Shares the "culture" collection with LibraryTests, so xUnit runs the two classes one after
	/// the other; LibraryTests changes the global culture while it runs.
	/// </summary>
	[Collection("culture")]
	public class GameTests
	{
		class TestGame : Game
		{
			/// <summary>
			/// Starts unsignalled and is set by notifyCalcReady; a test that waits on it a second
			/// time must Reset it first, because a finished search or a stop leaves it set.
			/// </summary>
			internal ManualResetEvent ready=new ManualResetEvent(false);
			/// <summary>
			/// Stays -1 until a search reports; it then holds the ply that search reached.
			/// </summary>
			internal int readyPly=-1;
			internal int pvNotifications;

			/// <summary>
			/// Counts only SEARCH_IN_PROGRESS notifications and ignores every other kind.
			/// </summary>
			public override void notify(NotificationTypeEnum ne, params object[] args)
			{
				if(ne==NotificationTypeEnum.SEARCH_IN_PROGRESS)
					pvNotifications++;
			}

			public override void notifyCalcReady(int ply, int time, int nodes)
			{
				readyPly=ply;
				ready.Set();
			}
		}

		/// <summary>
		/// Moves are split on single spaces and passed with no promotion callback, so a promotion
		/// here fails the assert.
		/// </summary>
		static void play(Game g, string moves)
		{
			foreach(string m in moves.Split(' '))
				Assert.True(g.move(m, null));
		}

		[Fact]
		public void MovesInsideTheGameBuildTheTree()
		{
			Game g=new Game();
			int asked=0;
			// The delegate is asked only when a new move leaves the existing tree: replaying e5
			// after the undos doesn't call it, but c5 from the root calls it once.
			g.qvDelegate=delegate { asked++; return Game.VariantType.StrongVariant; };
			play(g, "e2e4 e7e5 g1f3");
			Assert.False(g.move("e2e5", null));
			// PlyIndex is zero-based, so the third ply of the main line has index 2.
			Assert.Equal(3, g.Root.NextPV.NextPV.PlyIndex+1);
			g.undo();
			g.undo();
			Assert.Equal("e4", g.getGameString().CurrentMove.SanString);
			play(g, "e7e5");
			Assert.Equal(0, asked);
			g.jump(g.Root);
			play(g, "c7c5");
			Assert.Equal(1, asked);
			// StrongVariant keeps e5 2.Nf3 as the main line and adds c5 as a bracketed side line
			// after e5.
			Assert.Equal("1.e4 e5 (1...c5) 2.Nf3", g.getGameString().ToString());
			MoveNode[] offered=null;
			g.jump(g.Root);
			// With more than one continuation, redo passes them all to the callback, main line
			// first, and plays the one at the returned index; 1 picks c5 here.
			g.redo(delegate(MoveNode[] m) { offered=m; return 1; });
			Assert.Equal(new[] { "1...e5", "1...c5" }, Array.ConvertAll(offered, m => m.NumberedSanString));
			Assert.Equal("rnbqkbnr/pp1ppppp/8/2p5/4P3/8/PPPP1PPP/RNBQKBNR w KQkq c6 0 2", g.getFenString());
			Assert.Equal("1...c5", g.findLast().NumberedSanString);
			g.jump(g.Root);
			// MainLine puts the new move first, so d5 becomes the main line and both older
			// continuations become variations.
			g.qvDelegate=delegate { return Game.VariantType.MainLine; };
			play(g, "d7d5");
			Assert.Equal("1.e4 d5 (1...e5 2.Nf3) (1...c5)", g.getGameString().ToString());
			// Jumping to null goes back to before the first move, the start position.
			g.jump(null);
			Assert.Equal(Engine.StartFen, g.getFenString());
			// A null chooser makes redo take the main continuation, d5.
			g.redo(null);
			Assert.Equal("1...d5", g.findLast().NumberedSanString);
			MoveStringBuilder msb=g.getGameString();
			int start, len;
			// findMoveRange gives the offset and length of a node's text in the rendered string,
			// and findMoveAtPosition maps an offset back to its node; offset 0 lies in "1.e4", the
			// root.
			Assert.True(msb.findMoveRange(g.Root.NextPV, out start, out len));
			Assert.Equal("d5", msb.ToString().Substring(start, len));
			Assert.Same(g.Root.NextPV, msb.findMoveAtPosition(start+1));
			Assert.Same(g.Root, msb.findMoveAtPosition(0));
		}

		[Fact]
		public void PromotionAsksForThePiece()
		{
			Game g=new Game();
			// The second argument overrides the FEN's move number, as StartFen and "40.e8=N" show.
			g.init("8/4P3/8/8/k7/8/8/4K3 w - - 0 1", 40);
			// A pawn move onto the last rank without a callback is refused; with one, the returned
			// piece is promoted to.
			Assert.False(g.move("e7e8", null));
			Assert.True(g.move("e7e8", delegate { return PieceEnum.Knight; }));
			// Coordinates are zero-based file and rank, so (4, 7) is e8.
			Assert.Equal(PieceEnum.WHITE_KNIGHT, g.iEng.getPieceAt(4, 7));
			Assert.Equal("40.e8=N", g.Root.NumberedSanString);
			Assert.Equal("8/4P3/8/8/k7/8/8/4K3 w - - 0 40", g.StartFen);
		}

		[Fact]
		public void EndOfGameIsAnnounced()
		{
			Game g=new Game();
			// The end status string stays null while the game is running.
			Assert.Null(g.LocalEndStatusString);
			play(g, "f2f3 e7e5 g2g4 d8h4");
			Assert.Equal(GameEndStatus.Checkmate, g.EndStatus);
			Assert.Equal("Checkmate, Black wins", g.LocalEndStatusString);
			// init evaluates the new position at once: Black to move has no legal move and is not
			// in check.
			g.init("7k/5Q2/6K1/8/8/8/8/8 b - - 0 1");
			Assert.Equal("Stalemate", g.LocalEndStatusString);
		}

		[Fact]
		public void FixedDepthSearchEndsWithALegalMove()
		{
			TestGame g=new TestGame();
			play(g, "e2e4");
			TimeControl tc=new TimeControl();
			// A ply controller stops the search at SearchPly; start must receive side and move
			// number before go.
			tc.Type=TimeControlTypeEnum.PLYCONTROLLER;
			tc.SearchPly=3;
			tc.start(g.SideToMove, g.MoveNumber);
			g.go(tc);
			Assert.True(g.ready.WaitOne(20000));
			Assert.Equal(3, g.readyPly);
			Assert.True(g.pvNotifications>0);
			string best=g.getBestMove();
			// The engine's best move, in UCI form, has to be legal in the current position.
			Assert.True(g.iEng.checkAndMakeMove(Engine.parseUci(best)));
			g.endThread();
		}

		[Fact]
		public void StopEndsAnalysisWithoutAMove()
		{
			TestGame g=new TestGame();
			// A null time control starts an unlimited analysis that only stop ends.
			g.go(null);
			Thread.Sleep(300);
			Assert.True(g.isComputing);
			// stop is synchronous: when it returns the search has ended, the ready event is set,
			// no best move is left and nothing was played.
			g.stop();
			Assert.False(g.isComputing);
			Assert.True(g.ready.WaitOne(0));
			Assert.Null(g.getBestMove());
			Assert.Equal(Engine.StartFen, g.getFenString());
			Assert.Null(g.Root);
			// A timed search ends by itself.
			TimeControl tc=new TimeControl();
			tc.MoveTime=200;
			tc.start(g.SideToMove, g.MoveNumber);
			// Reset is needed because the stop above left the event set.
			g.ready.Reset();
			g.go(tc);
			Assert.True(g.ready.WaitOne(5000));
			Assert.NotNull(g.getBestMove());
			g.endThread();
		}

		[Fact]
		public void PgnDatabaseKeepsGamesWithVariationsAndComments()
		{
			// A GUID in the name gives each run its own file.
			string file=Path.Combine(Path.GetTempPath(), "brivalio-test-"+Guid.NewGuid()+".pgn");
			Game g=new Game();
			g.qvDelegate=delegate { return Game.VariantType.StrongVariant; };
			play(g, "e2e4 e7e5 g1f3 b8c6");
			// Jumping to e5 and playing f4 there makes it a variation of 2.Nf3 under
			// StrongVariant.
			g.jump(g.Root.NextPV);
			play(g, "f2f4");
			g.Root.NextPV.NextPV.Comment="{main line}";
			GameInfo gi1=new GameInfo();
			gi1.setTag("White", "Anna");
			gi1.setTag("Black", "Brivalio Chess");
			gi1.Result=GameResultEnum.REMIS;
			gi1.setTag("FEN", g.StartFen);
			gi1.Root=g.Root;
			Game g2=new Game();
			g2.init("4k3/8/8/8/8/8/4P3/4K3 b - - 0 30");
			play(g2, "e8d7 e2e4");
			GameInfo gi2=new GameInfo();
			gi2.setTag("FEN", g2.StartFen);
			gi2.setDateToday();
			gi2.Root=g2.Root;

			IDatabase db=PgnDb.open(file, true, null);
			db.addGame(gi1);
			db.addGame(gi2);
			db.close();
			// Deleting the .sci file written beside the PGN means the reopen can't use it.
			File.Delete(file+".sci");
			db=PgnDb.open(file, false, null);
			try
			{
				Assert.Equal(2, db.Count);
				IGameInfo r1=db[0];
				Assert.Equal("Anna", r1.getTag("White"));
				Assert.Equal(GameResultEnum.REMIS, r1.Result);
				Assert.Contains("White: Anna\r\n", r1.ToString());
				Assert.DoesNotContain("#game#", r1.ToString());
				Game back=new Game();
				back.init((GameInfo)r1);
				// The comment follows Nf3, the variation follows in brackets, and the main line
				// picks up again with a numbered Black move.
				Assert.Equal("1.e4 e5 2.Nf3 {main line} (2.f4) 2...Nc6", back.getGameString().ToString());
				back.jump(back.findLast());
				Assert.Equal("r1bqkbnr/pppp1ppp/2n5/4p3/4P3/5N2/PPPP1PPP/RNBQKB1R w KQkq - 2 3", back.getFenString());
				IGameInfo r2=db[1];
				// A game stored with no result set is read back as LINE.
				Assert.Equal(GameResultEnum.LINE, r2.Result);
				Assert.Equal(DateTime.Now.ToString("yyyy.MM.dd"), r2.getTag("Date"));
				back.init((GameInfo)r2);
				Assert.Equal("30...Kd7 31.e4", back.getGameString().ToString());
			}
			finally
			{
				db.close();
				File.Delete(file);
				File.Delete(file+".sci");
			}
		}
	}
}
