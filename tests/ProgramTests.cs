/*
 * Drives the main window end to end by calling MainForm's private handlers and fields through
 * Ui.call and Ui.get instead of real input: dragged and tapped moves, toolbar buttons, menus, the
 * options dialog, board setup, FEN and PGN files, and piece skins. Each test begins with start,
 * which saves fresh options with a 2-ply engine so replies come fast, clears the cached options
 * and database, and runs BrivalioApp.init so the app reads them back. The app's state lives in
 * BrivalioApp statics, so the game property and the helpers reach it there, and engine replies are
 * awaited through engineAnswered with a timeout.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using brivalio.db;
using brivalio.engine;
using brivalio.pgn;
using brivalio.ui;
using melsatix.ui;
using Xunit;

namespace brivalio.tests
{
	/// <summary>
	/// The main window, through MainForm's own handlers under Xvfb.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// prepare may change the options before they are saved; clearing UIApp.options makes init
		/// load the saved copy.
		/// </summary>
		static MainForm start(Action<AppOptions> prepare)
		{
			AppOptions o=new AppOptions();
			o.TControl.Type=TimeControlTypeEnum.PLYCONTROLLER;
			o.TControl.SearchPly=2;
			if(prepare!=null)
				prepare(o);
			UIAppBase.Name="Brivalio Chess";
			UIApp.saveOptions(o);
			UIApp.options=null;
			BrivalioApp.CurrentDb=null;
			BrivalioApp.init();
			MainForm mf=(MainForm)UIApp.MainForm;
			mf.Show();
			// Pumps messages for 200 ms so the form has laid out before the first handler call.
			Ui.waitFor(() => false, 200);
			return mf;
		}

		static Game game
		{
			get { return BrivalioApp.game; }
		}

		/// <summary>
		/// File a is column 0 and rank 8 is row 0; with a field size of 32, e2 is at (4*32+16,
		/// 6*32+16) = (144, 208).
		/// </summary>
		static MouseEventArgs at(MainForm mf, string sq)
		{
			int fs=((BoardPainter)Ui.get(mf, "boardPainter")).FieldSize;
			return new MouseEventArgs(MouseButtons.Left, 1, (sq[0]-'a')*fs+fs/2, ('8'-sq[1])*fs+fs/2, 0);
		}

		static void drag(MainForm mf, string from, string to)
		{
			Ui.call(mf, "MainForm_MouseDown", mf, at(mf, from));
			Ui.call(mf, "MainForm_MouseMove", mf, at(mf, to));
			Ui.call(mf, "MainForm_MouseUp", mf, at(mf, to));
		}

		static void menu(MainForm mf, string handler)
		{
			Ui.call(mf, handler, mf, EventArgs.Empty);
		}

		static void toolbar(MainForm mf, string button)
		{
			ToolBarButton b=(ToolBarButton)Ui.get(mf, button);
			// Toggle buttons flip Pushed first, as a real click does before ButtonClick is raised.
			if(b.Style==ToolBarButtonStyle.ToggleButton)
				b.Pushed=!b.Pushed;
			Ui.call(mf, "tbMain_ButtonClick", mf, new ToolBarButtonClickEventArgs(b));
		}

		/// <summary>
		/// The human has White, so White to move with no search running means the engine has
		/// answered.
		/// </summary>
		static bool engineAnswered()
		{
			return game.SideToMove==ColorEnum.WHITE && !game.isComputing;
		}

		/// <summary>
		/// Joins the principal-variation labels, each followed by "|".
		/// </summary>
		static string labels(MainForm mf)
		{
			string s="";
			foreach(Label l in (Label[])Ui.get(mf, "labPV"))
				s+=l.Text+"|";
			return s;
		}

		[Fact]
		public void StartPlayByDraggingAndExit()
		{
			Ui.run(delegate
			{
				MainForm mf=start(o => o.EngineParams.AnalyzePVCount=4);
				// The value set in prepare shows up in the loaded options.
				Assert.Equal(4, BrivalioApp.Options.EngineParams.AnalyzePVCount);
				// A failing idle or posted call is shown, and later calls still run.
				lorlemex.AsyncCall idle=mf.Evs.IdleFunc;
				System.Collections.ArrayList shown=new System.Collections.ArrayList();
				mf.Evs.IdleFunc=delegate { throw new InvalidOperationException("idle"); };
				// The handler restores the real idle function so the failure is reported once.
				Ui.answerMessageBox(s => { shown.Add(s); mf.Evs.IdleFunc=idle; });
				Assert.True(Ui.waitFor(() => shown.Count==1, 5000), "idle");
				Ui.answerMessageBox(s => shown.Add(s));
				bool ran=false;
				mf.Evs.invokeAsync(delegate { throw new InvalidOperationException("call"); });
				mf.Evs.invokeAsync(delegate { ran=true; });
				Assert.True(Ui.waitFor(() => ran && shown.Count==2, 5000), "call");
				// Each message is the exception text, and the call posted after the throwing one
				// still runs.
				Assert.Equal(new object[] { "idle", "call" }, shown.ToArray());
				Assert.Equal(new[] { "Game", "Edit" }, new[] { mf.Menu.MenuItems[0].Text, mf.Menu.MenuItems[1].Text });
				Assert.Equal(6, ((ToolBar)Ui.get(mf, "tbMain")).Buttons.Count);
				// An illegal drag leaves the start position unchanged.
				drag(mf, "e2", "e5");
				Assert.Equal(Engine.StartFen, game.getFenString());
				drag(mf, "e2", "e4");
				Assert.Equal(PieceEnum.WHITE_PAWN, game.iEng.getPieceAt(4, 3));
				Assert.True(Ui.waitFor(engineAnswered, 20000), "line 94");
				Assert.Equal(1, game.Root.NextPV.PlyIndex);
				Assert.Contains("White to move", labels(mf));
				BrivalioApp.Options.fSmallView=true;
				mf.Close();
				// Options are saved when the form closes.
				Assert.True(((AppOptions)UIApp.loadOptions()).fSmallView, "line 99");
			});
		}

		[Fact]
		public void PromotionAndTapInput()
		{
			Ui.run(delegate
			{
				// With drag and drop off, a release on the source and then one on the target makes
				// the move.
				MainForm mf=start(o => o.DragAndDrop=false);
				game.init("8/4P3/8/8/k7/8/P7/4K3 w - - 0 1");
				Ui.whenShown("PromoSelForm", f => Ui.call(f, "PromoSelForm_MouseDown", f, new MouseEventArgs(MouseButtons.Left, 1, 4+32+10, 10, 0)));
				Ui.call(mf, "MainForm_MouseUp", mf, at(mf, "e7"));
				Ui.call(mf, "MainForm_MouseUp", mf, at(mf, "e8"));
				// The click in the promotion form picks a knight.
				Assert.Equal(PieceEnum.WHITE_KNIGHT, game.iEng.getPieceAt(4, 7));
				Assert.True(Ui.waitFor(engineAnswered, 20000), "line 114");
				mf.Close();
			});
		}

		[Fact]
		public void ToolbarButtons()
		{
			Ui.run(delegate
			{
				MainForm mf=start(null);
				// Forcing with White to move makes the engine play White's move; forcing again
				// makes it play Black's.
				toolbar(mf, "tbbForceMove");
				Assert.True(Ui.waitFor(() => game.SideToMove==ColorEnum.BLACK && !game.isComputing, 20000), "line 126");
				toolbar(mf, "tbbForceMove");
				Assert.True(Ui.waitFor(engineAnswered, 20000), "line 128");
				// Force while thinking: the engine plays at once.
				BrivalioApp.Options.TControl.Type=TimeControlTypeEnum.TIMEPERMOVE;
				// A minute per move keeps the next search running, so the second press arrives
				// while it thinks and it moves at once.
				BrivalioApp.Options.TControl.MoveTime=60000;
				toolbar(mf, "tbbForceMove");
				Assert.True(game.isComputing, "line 133");
				Ui.waitFor(() => false, 300);
				toolbar(mf, "tbbForceMove");
				Assert.True(Ui.waitFor(() => game.SideToMove==ColorEnum.BLACK && !game.isComputing, 5000), "line 136");
				Assert.Equal(3, game.findLast().PlyIndex+1);

				// Back twice, a new move inside the game becomes a variation, forward asks.
				toolbar(mf, "tbbBack");
				toolbar(mf, "tbbBack");
				Assert.Equal(ColorEnum.BLACK, game.SideToMove);
				string main=game.Root.NextPV.SanString;
				// The test plays whichever of d5 and e5 the engine didn't.
				string other=main=="d5" ? "e5" : "d5";
				BrivalioApp.Options.fAnalyze=true;
				// A move off the stored line opens a chooser; "new variation" keeps the engine's
				// move as the main line.
				Ui.whenShown("VarSelForm", f => ((Button)Ui.get(f, "btNewVar")).PerformClick());
				drag(mf, other[0]+"7", other);
				Assert.Equal(other, game.findLast().SanString);
				Assert.Equal(main, game.Root.NextPV.SanString);
				toolbar(mf, "tbbBack");
				// Forward with two continuations opens a list; index 1 picks the variation.
				Ui.whenShown("NextMoveSelForm", f => ((ListBox)Ui.get(f, "lbMoves")).SelectedIndex=1);
				toolbar(mf, "tbbForward");
				Assert.Equal(other, game.findLast().SanString);

				// Analysis on shows its lines; off stops it.
				BrivalioApp.Options.fAnalyze=false;
				toolbar(mf, "tbbAnalyze");
				Assert.True(BrivalioApp.Options.fAnalyze, "line 158");
				// The wait ends once analysis is running and a line with a second move number is
				// shown.
				Assert.True(Ui.waitFor(() => game.isComputing && labels(mf).Contains(" 2."), 10000), "line 159");
				string fen=game.getFenString();
				toolbar(mf, "tbbAnalyze");
				Assert.False(game.isComputing);
				// Stopping analysis leaves the position as it was.
				Assert.Equal(fen, game.getFenString());

				// Switch sides flips the board.
				toolbar(mf, "tbbSwitchSides");
				Point p=new Point();
				((BoardPainter)Ui.get(mf, "boardPainter")).fillField(1, 1, ref p);
				// After the flip, field (1, 1) fills the point (7, 0).
				Assert.Equal(new Point(7, 0), p);

				// The small view lists the moves; a tap on one jumps there.
				toolbar(mf, "tbbSwitchView");
				TextBox list=(TextBox)Ui.get(mf, "labGameInfo");
				Assert.True(list.Visible, "line 174");
				Assert.StartsWith("1."+game.Root.SanString, list.Text);
				// A click with the caret at offset 1, inside the first move, jumps to that move.
				list.Select(1, 0);
				Ui.call(list, "OnClick", EventArgs.Empty);
				Assert.Same(game.Root, game.getGameString().CurrentMove);
				mf.Close();
			});
		}

		[Fact]
		public void NewSaveAndPgnDatabase()
		{
			string autosave=Path.Combine(melsatix.ce.CeUtil.getSpecialFolderPath(melsatix.ce.CeUtil.SpecialFolderEnum.Personal), "Brivalio autosave.pgn");
			string keep=autosave+".testkeep";
			// An existing autosave file is moved aside and put back in finally.
			if(File.Exists(autosave))
				File.Move(autosave, keep);
			try
			{
				Ui.run(delegate
				{
					MainForm mf=start(null);
					drag(mf, "d2", "d4");
					Assert.True(Ui.waitFor(engineAnswered, 20000), "line 197");
					Ui.whenShown("GameInfoForm", delegate(Form f)
					{
						((TextBox)Ui.get(f, "tbWhite")).Text="Anna";
						((RadioButton)Ui.get(f, "rbBW")).Checked=true;
						((Button)Ui.get(f, "btSave")).PerformClick();
					});
					// Saving opens the game info dialog and stores the game in the autosave
					// database.
					menu(mf, "miSave_Click");
					Assert.True(mf.Visible, "line 205");
					menu(mf, "miNewGame_Click");
					Assert.Null(game.Root);

					BrivalioApp.Options.LastOpenDb=autosave;
					// With LastOpenDb set, the PGN dialog opens that file; focusing a row shows
					// its details.
					Ui.whenShown("PgnForm", delegate(Form f)
					{
						TextBox[] rows=(TextBox[])Ui.get(f, "tbGameInfos");
						Assert.Equal("1 Anna - Brivalio Chess", rows[0].Text);
						Assert.Equal("", rows[1].Text);
						Ui.call(f, "tbGotFocus", rows[0], EventArgs.Empty);
						Assert.Contains("Result: 0-1", ((TextBox)Ui.get(f, "tbGameInfo")).Text);
						f.Close();
					});
					menu(mf, "miPgn_Click");
					Assert.Equal("1.d4", game.Root.NumberedSanString);
					// The game is loaded from its start, not at its last move.
					Assert.Equal(Engine.StartFen, game.getFenString());
					Assert.Equal(autosave, BrivalioApp.CurrentDb.Name);

					Ui.whenShown("PgnForm", delegate(Form f)
					{
						// Closing the PGN file clears the current database and the stored path,
						// but keeps the loaded game.
						Ui.call(f, "miClosePgn_Click", f, EventArgs.Empty);
						f.Close();
					});
					menu(mf, "miPgn_Click");
					Assert.Null(BrivalioApp.CurrentDb);
					Assert.Null(BrivalioApp.Options.LastOpenDb);
					Assert.Equal("1.d4", game.Root.NumberedSanString);
					mf.Close();
				});
			}
			finally
			{
				File.Delete(autosave);
				File.Delete(autosave+".sci");
				if(File.Exists(keep))
					File.Move(keep, autosave);
			}
		}

		[Fact]
		public void FenSaveAndLoad()
		{
			string file=Path.Combine(Path.GetTempPath(), "brivalio-test.fen");
			Ui.run(delegate
			{
				MainForm mf=start(null);
				game.init("4k3/8/8/8/8/8/4P3/4K3 w - - 0 1");
				// The answered file dialog returns this path; saving writes the position's FEN.
				Ui.answerFileDialog(file);
				menu(mf, "miFenSave_Click");
				Assert.Equal("4k3/8/8/8/8/8/4P3/4K3 w - - 0 1", File.ReadAllText(file).Trim());
				game.init();
				Ui.answerFileDialog(file);
				menu(mf, "miFenLoad_Click");
				Assert.Equal("4k3/8/8/8/8/8/4P3/4K3 w - - 0 1", game.getFenString());
				// An empty file fails to read: a message is shown and the position set by init
				// stays.
				File.WriteAllText(file, "");
				string msg=null;
				Ui.answerFileDialog(file);
				Ui.answerMessageBox(s => msg=s);
				menu(mf, "miFenLoad_Click");
				Assert.Equal("Error reading FEN", msg);
				Assert.Equal(Engine.StartFen, game.getFenString());
				mf.Close();
			});
			File.Delete(file);
		}

		[Fact]
		public void SetupBoardGotoAboutAndReminder()
		{
			Ui.run(delegate
			{
				MainForm mf=start(null);
				Ui.whenShown("BoardSetupForm", delegate(Form f)
				{
					Ui.call(f, "btEmpty_Click", f, EventArgs.Empty);
					Action<int, int> tap=(x, y) => Ui.call(f, "BoardSetupForm_MouseDown", f, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
					tap(5, 5);
					tap(5, 5+22);
					tap(5, 5+22);
					string msg=null;
					Ui.answerMessageBox(s => msg=s);
					Ui.call(f, "btOK_Click", f, EventArgs.Empty);
					// The three taps don't make a legal position, so OK shows a message and the
					// dialog stays open.
					Assert.Equal("Invalid position", msg);
					tap(186+27+5, 10+5);
					tap(22*7+5, 22*7+5);
					((CheckBox)Ui.get(f, "cbBlack")).Checked=true;
					((NumericUpDown)Ui.get(f, "nudMoveNumber")).Value=12;
					// The later taps leave the two kings of the expected FEN; Black to move and
					// move 12 come from the checkbox and counter.
					Ui.call(f, "btOK_Click", f, EventArgs.Empty);
				});
				menu(mf, "miSetupBoard_Click");
				Assert.Equal("K7/8/8/8/8/8/8/7k b - - 0 12", game.getFenString());
				// Aborting leaves the position unchanged.
				Ui.whenShown("BoardSetupForm", f => Ui.call(f, "btAbort_Click", f, EventArgs.Empty));
				menu(mf, "miSetupBoard_Click");
				Assert.Equal("K7/8/8/8/8/8/8/7k b - - 0 12", game.getFenString());

				game.init();
				game.move("e2e4");
				game.move("e7e5");
				menu(mf, "miGotoStart_Click");
				Assert.Equal(Engine.StartFen, game.getFenString());
				menu(mf, "miGotoEnd_Click");
				Assert.Equal("e5", game.getGameString().CurrentMove.SanString);

				// A mate is announced.
				game.init("6k1/5ppp/8/8/8/8/8/R5K1 w - - 0 1");
				string end=null;
				Ui.answerMessageBox(s => end=s);
				drag(mf, "a1", "a8");
				// The mate is reported in a message box, and no engine search starts afterwards.
				Assert.Equal("Checkmate, White wins", end);
				Assert.False(game.isComputing);

				string about=null;
				Ui.answerMessageBox(s => about=s);
				menu(mf, "miAbout_Click");
				Assert.Contains("Brivalio Chess", about);
				Assert.Contains("Unregistered", about);

				Bitmap bmp=new Bitmap(mf.ClientSize.Width, mf.ClientSize.Height);
				Graphics gr=Graphics.FromImage(bmp);
				// Calls the paint handler on a bitmap and counts the BlueViolet pixels drawn.
				Ui.call(mf, "MainForm_Paint", mf, new PaintEventArgs(gr, mf.ClientRectangle));
				int violet=0;
				for(int x=0;x<bmp.Width;x++)
					for(int y=0;y<bmp.Width;y++)
						if(bmp.GetPixel(x, y).ToArgb()==Color.BlueViolet.ToArgb())
							violet++;
				Assert.True(violet>20, "line 323");
				mf.Close();
			});
		}

		/// <summary>
		/// Looks only at direct children of the form.
		/// </summary>
		static ToolBar toolBarOf(Form f)
		{
			foreach(Control c in f.Controls)
				if(c is ToolBar)
					return (ToolBar)c;
			return null;
		}

		[Fact]
		public void OptionsApplyToBoardAndEngineAndStay()
		{
			Ui.run(delegate
			{
				MainForm mf=start(null);
				Ui.whenShown("OptionsForm", delegate(Form f)
				{
					((NumericUpDown)Ui.get(f, "nudMoveTime")).Value=3;
					((RadioButton)Ui.get(f, "rbTimePerMove")).Checked=true;
					Assert.Equal("Time in seconds:", ((Label)Ui.get(f, "labInfo")).Text);
					// Button 1 cancels, so the changes made in the dialog are dropped.
					Ui.click(toolBarOf(f), 1);
				});
				menu(mf, "miOptions_Click");
				Assert.Equal(TimeControlTypeEnum.PLYCONTROLLER, BrivalioApp.Options.TControl.Type);
				Assert.Equal(2, BrivalioApp.Options.TControl.SearchPly);

				Ui.whenShown("OptionsForm", delegate(Form f)
				{
					((NumericUpDown)Ui.get(f, "nudMoveTime")).Value=3;
					((CheckBox)Ui.get(f, "cbDragAndDrop")).Checked=false;
					((CheckBox)Ui.get(f, "cbBlunder")).Checked=true;
					((CheckBox)Ui.get(f, "cbShowThinking")).Checked=false;
					((NumericUpDown)Ui.get(f, "nudPVCount")).Value=5;
					((NumericUpDown)Ui.get(f, "nudHashSize")).Value=64;
					((TabControl)Ui.get(f, "tabControl1")).SelectedIndex=1;
					((Button)Ui.get(f, "btGreenTrees")).PerformClick();
					((ComboBox)Ui.get(f, "cbChessSet")).SelectedIndex=1;
					// Button 0 accepts; with the ply controller kept, the move-time field sets
					// SearchPly to 3.
					Ui.click(toolBarOf(f), 0);
				});
				menu(mf, "miOptions_Click");
				AppOptions o=BrivalioApp.Options;
				Assert.Equal(3, o.TControl.SearchPly);
				Assert.False(o.DragAndDrop);
				Assert.False(o.ShowThinking);
				// The blunder box turns on easy mode, and the hash size is passed to the game's
				// engine.
				Assert.True(o.EngineParams.EasyMode);
				Assert.Equal(5, o.EngineParams.AnalyzePVCount);
				Assert.Equal(64, BrivalioApp.game.EngineParams.HashTableSizeKB);
				Assert.Equal(1, o.BoardOptions.ChessSetIdx);
				// Chess set 1 selects the font skin.
				Assert.Equal("FontSkin", BrivalioApp.Skin.GetType().Name);
				BrivalioApp.Skin.getPiece(PieceEnum.WHITE_KING, ColorEnum.WHITE, 31);
				Assert.Equal(unchecked((int)0xFF56D244), BrivalioApp.Skin.getColor(ColorEnum.WHITE).ToArgb());

				// The small view shows the PV count's lines.
				toolbar(mf, "tbbSwitchView");
				Label[] pv=(Label[])Ui.get(mf, "labPV");
				// The small view shows one label per principal variation, five here.
				Assert.Equal(5, Array.FindAll(pv, l => l.Visible).Length);
				mf.Close();
				AppOptions saved=(AppOptions)UIApp.loadOptions();
				Assert.Equal(1, saved.BoardOptions.ChessSetIdx);
				Assert.Equal(TimeControlTypeEnum.PLYCONTROLLER, saved.TControl.Type);
				Assert.False(saved.DragAndDrop);
			});
		}

		[Fact]
		public void SkinsDrawPiecesOnTheSquareColours()
		{
			Ui.run(delegate
			{
				brivalio.ui.skin.SkinParameter sp=new brivalio.ui.skin.SkinParameter();
				brivalio.ui.skin.ISkin bitmaps=brivalio.ui.skin.SkinParameter.createSkin(0);
				bitmaps.setParam(sp);
				Bitmap b=bitmaps.getPiece(PieceEnum.BLACK_ROOK, ColorEnum.WHITE, 32);
				// The bitmap skin draws the piece on the square colour: the corner shows the
				// square and the centre the piece.
				Assert.Equal(sp.WhiteFieldColor, b.GetPixel(1, 1).ToArgb());
				Assert.NotEqual(sp.WhiteFieldColor, b.GetPixel(b.Width/2, b.Height/2).ToArgb());
				// UNKNOWN draws an empty square.
				Assert.Equal(sp.BlackFieldColor, bitmaps.getPiece(PieceEnum.UNKNOWN, ColorEnum.BLACK, 32).GetPixel(16, 16).ToArgb());
				// setColor, called through Ui.call, changes the square colour used for later
				// pieces.
				Ui.call(bitmaps, "setColor", ColorEnum.BLACK, Color.Blue);
				Assert.Equal(Color.Blue.ToArgb(), bitmaps.getColor(ColorEnum.BLACK).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), bitmaps.getPiece(PieceEnum.UNKNOWN, ColorEnum.BLACK, 32).GetPixel(16, 16).ToArgb());
				bitmaps.Dispose();

				brivalio.ui.skin.ISkin letters=brivalio.ui.skin.SkinParameter.createSkin(1);
				sp.BlackPieceColor=Color.Red.ToArgb();
				letters.setParam(sp);
				b=letters.getPiece(PieceEnum.BLACK_QUEEN, ColorEnum.BLACK, 40);
				Assert.Equal(40, b.Width);
				// The letter skin draws at the size asked for, on the square colour, with the
				// letter in BlackPieceColor.
				Assert.Equal(sp.BlackFieldColor, b.GetPixel(0, 0).ToArgb());
				bool red=false;
				for(int x=0;x<40;x++)
					for(int y=0;y<40;y++)
						red|=b.GetPixel(x, y).ToArgb()==Color.Red.ToArgb();
				Assert.True(red, "the letter is drawn in the piece colour");
				letters.Dispose();
			});
		}
	}
}
