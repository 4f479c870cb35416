/*
 * Hosts the chess board window. It draws the board through a BoardPainter, turns taps or drags on
 * the board into moves for the shared Game, and shows engine output in lab1 and one or more PV
 * labels. Engine results arrive through the public notify methods, each reading its values from an
 * object array. Most commands first call stopAndWait or stopAndDisableAnalyze, so the engine is
 * halted and queued calls are drained before the position changes. They then call the overridden
 * Invalidate, which refreshes the board and the text together.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Text;
using brivalio.engine;
using brivalio.db;
using System.Threading;
using melsatix.lic;
using lorlemex;
using brivalio.pgn;


namespace brivalio.ui
{
	public class MainForm : System.Windows.Forms.Form
	{

		/// <summary>
		/// Reads and writes the static BrivalioApp.game, so the game created in the constructor is
		/// shared state rather than a field of this form.
		/// </summary>
		Game game
		{
			get
			{
				return BrivalioApp.game;
			}
			set
			{
				BrivalioApp.game = value;
			}
		}
		brivalio.ui.skin.ISkin skin
		{
			get
			{
				return BrivalioApp.Skin;
			}
		}
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ImageList ilButtons;
		private System.Windows.Forms.ToolBar tbMain;
		private System.Windows.Forms.ToolBarButton tbbSwitchSides;
		private System.Windows.Forms.MenuItem miNewGame;
		private System.Windows.Forms.ToolBarButton tbbForceMove;
		private System.Windows.Forms.ToolBarButton tbbBack;
		private System.Windows.Forms.ToolBarButton tbbForward;
		private System.Windows.Forms.MenuItem miOptions;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.ToolBarButton tbbAnalyze;
		private System.Windows.Forms.Timer evsTimer;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miFenLoad;
		private System.Windows.Forms.MenuItem miFenSave;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem miSetupBoard;

		/// <summary>
		/// Height in pixels of lab1 and of each PV label; PV label i sits (i+1)*LabHeight below the
		/// board, so label 1 starts 28 pixels below it.
		/// </summary>
		const int LabHeight = 14;
		private System.Windows.Forms.ToolBarButton tbbSwitchView;
		internal System.Windows.Forms.Label lab1;
		/// <summary>
		/// Set only inside stopAndWait; while it is true, notifyBestMove drops the engine's move
		/// instead of playing it.
		/// </summary>
		bool fIgnoreMove=false;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem miGotoStart;
		private System.Windows.Forms.MenuItem miGotoEnd;
		private System.Windows.Forms.TextBox labGameInfo;
		private System.Windows.Forms.MenuItem miAbout;
		private System.Windows.Forms.MenuItem miPgn;

		Label[] labPV;
		private System.Windows.Forms.MenuItem miSave;
		IGameInfo currentGame;
		/// <summary>
		/// Built by setGameInfo and used by labGameInfo_Click to map a caret position back to a
		/// move, so it must describe the text currently shown.
		/// </summary>
		MoveStringBuilder msb;
		bool fInSetGameInfo=false;

		DateTime startTime;
		Game.QueryMoveDelegate delQueryMove;
		/// <summary>
		/// from and to hold board coordinates filled by fillField; fTapped is true while a first
		/// tap waits for its target square.
		/// </summary>
		Point from;
		Point to;
		bool fTapped=false;


		/// <summary>
		/// Adds two dots when Black is to move, so move 12 prints as 12.e4 for White and 12...e5
		/// for Black.
		/// </summary>
		string formatMove(ColorEnum sideToMove, int moveNr, string mstr)
		{
			string dots=(sideToMove==ColorEnum.Black?"..":"");

			return String.Format("{0}.{1}{2}",moveNr,dots,mstr);
		}
		/// <summary>
		/// Fills the move list only in small view and highlights the current move. It puts the
		/// caret at the end of the move and scrolls there, then selects the move itself, so the
		/// whole move is in view when highlighted.
		/// </summary>
		void setGameInfo()
		{
			// game is still null while the constructor runs setupViewParameter, before UIGame is
			// created.
			if(game==null || !BrivalioApp.Options.fSmallView)
				return;
			msb=game.getGameString();
			if(msb==null)
			{
				labGameInfo.Text="";
				return;
			}
			// Guards labGameInfo_Click while the text and selection are set here.
			fInSetGameInfo=true;
			labGameInfo.Text=msb.ToString();

			labGameInfo.Focus();

			int start1,len1;

			if(msb.CurrentMove!=null && msb.findMoveRange(msb.CurrentMove,out start1,out len1))
			{
				labGameInfo.Select(start1+len1,0);
				labGameInfo.ScrollToCaret();
				labGameInfo.Select(start1,len1);
			}
			else
			{
				labGameInfo.Select(0,0);
				labGameInfo.ScrollToCaret();
			}
			
			// Focus is handed back to lab1 asynchronously, so the read-only text box never keeps
			// focus; a tap on it raises Click, which jumps to the move at the caret.
			Evs.invokeAsync(unFocusCallback, null);
			fInSetGameInfo=false;
		}

		/// <summary>
		/// Jumps to the move whose text contains the tapped caret position, stopping the engine
		/// first so no result lands on the old position. The finally block returns focus to lab1
		/// even on the early returns or when the jump throws.
		/// </summary>
		private void labGameInfo_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(msb==null)
					return;
				if(fInSetGameInfo)
					return;
				int sel=labGameInfo.SelectionStart;
				MoveNode mn = msb.findMoveAtPosition(sel);

				stopAndWait(true);
				game.jump(mn);
				Invalidate();
			}
			finally
			{
				Evs.invokeAsync(unFocusCallback, null);
			}

		}

		/// <summary>
		/// Side to move and move number are read before game.move, so the label shows the number of
		/// the side that played the move. The engine move is converted to SAN before the position
		/// changes.
		/// </summary>
		public void notifyBestMove(object[] args)
		{
			if(!fIgnoreMove)
			{
				string move=(string)args[0];
				
				string sanmove=game.iEng.convertMoveToSan(move);
				lab1.Text=formatMove(game.SideToMove,game.MoveNumber,sanmove);
				

				game.move(move);
				Invalidate();

				hasGameEnded();
			}
		}
		/// <summary>
		/// Works only while analysing or showing thinking. Outside analysis pvs is 1, so only label
		/// 0 gets a line and the rest are cleared. A line missing from the recorder, or with a
		/// value at or below -9999, also clears its label. The loop ends early once it runs out of
		/// labels.
		/// </summary>
		public void notifyPVS(object[] args)
		{
			if(!BrivalioApp.Options.fAnalyze && !BrivalioApp.Options.ShowThinking)
				return;

			MoveRecorder mr = args[0] as MoveRecorder;
			if(mr==null)
				return;

			RecordedMove[] d=mr.getMoveList();
			int pvs=BrivalioApp.Options.fAnalyze?BrivalioApp.Options.EngineParams.AnalyzePVCount:1;
			for(int i=0;i<BrivalioApp.Options.EngineParams.AnalyzePVCount;i++)
			{
				if(i>=labPV.Length)
					return;

				string pvs1="";
				if(i<d.Length && i<pvs && d[i].Val>-9999)
				{
					string pvs2, pvs3;
					pvs2=PieceHelper.formatValue(d[i].Val, false);
					pvs3=game.iEng.convertPVSToSan(d[i].PV, game.MoveNumber);
					pvs1=String.Format("{0} {1}",pvs2, pvs3);
				}
				labPV[i].Text=pvs1;

			}

		}
		public void notifyThinking(object[] args)
		{
			
		}
		/// <summary>
		/// args holds ply, currMovePos, movesSearched, the engine move and nodes per second, in
		/// that order. For example, ply 6, move 3 of 20, Nf3 as White's tenth move at 5000 gives
		/// "Ply=6 3/20: 10.Nf3 5000nps".
		/// </summary>
		public void notifySearchInfo(object[] args)
		{
			int ply=(int)args[0];
			int currMovePos=(int)args[1];
			int movesSearched=(int)args[2];
			string currMove=(string)args[3];
			currMove=game.iEng.convertMoveToSan(currMove);
			int nps=(int)args[4];
			

			string txt=formatMove(game.SideToMove,game.MoveNumber,currMove);
			txt=String.Format("Ply={4} {2}/{3}: {1} {0}nps", nps, txt, currMovePos, movesSearched, ply);

			lab1.Text=txt;

		}

		/// <summary>
		/// Order matters. labPV gets one label before setupViewParameter lays it out, and the game
		/// is created and initialised before Evs exists. newGame runs last because stopAndWait
		/// needs both.
		/// </summary>
		public MainForm()
		{
			startTime=DateTime.Now;

			InitializeComponent();

			labPV=new Label[1];
			labPV[0]=new Label();
			Controls.Add(labPV[0]);
			
			tbbSwitchView.Pushed=BrivalioApp.Options.fSmallView;
			
			setupViewParameter();


			game=new UIGame(this);
			
			game.EngineParams=BrivalioApp.Options.EngineParams;
			game.qvDelegate=new Game.QueryVariantDelegate(variantQuery);
			delQueryMove=new Game.QueryMoveDelegate(queryMove);
			game.init();

			dummyCallback=new AsyncCall(dummyFunc);
			unFocusCallback=new AsyncCall(unfocusFunc);

			// Evs stays null until here, which is why Invalidate checks it when setupViewParameter
			// calls it earlier.
			Evs=new EventSystem(evsTimer);

			tbbAnalyze.Pushed=BrivalioApp.Options.fAnalyze;
			Evs.IdleFunc=new AsyncCall(idleCall);
			newGame();
		}
		public EventSystem Evs=null;
		AsyncCall dummyCallback;
		AsyncCall unFocusCallback;
		void dummyFunc(object[] args)
		{
		}
		void unfocusFunc(object[] args)
		{
			lab1.Focus();
		}

		/// <summary>
		/// Stops and drains the engine, resets the board, and starts a fresh tag set from
		/// BrivalioApp for the player names.
		/// </summary>
		void newGame()
		{
			stopAndWait(true);
			game.init();
			currentGame=BrivalioApp.newGameInfo();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );

		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miNewGame = new System.Windows.Forms.MenuItem();
			this.miSave = new System.Windows.Forms.MenuItem();
			this.miPgn = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miFenLoad = new System.Windows.Forms.MenuItem();
			this.miFenSave = new System.Windows.Forms.MenuItem();
			this.miOptions = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miSetupBoard = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.miGotoStart = new System.Windows.Forms.MenuItem();
			this.miGotoEnd = new System.Windows.Forms.MenuItem();
			this.ilButtons = new System.Windows.Forms.ImageList();
			this.tbMain = new System.Windows.Forms.ToolBar();
			this.tbbBack = new System.Windows.Forms.ToolBarButton();
			this.tbbForward = new System.Windows.Forms.ToolBarButton();
			this.tbbSwitchSides = new System.Windows.Forms.ToolBarButton();
			this.tbbForceMove = new System.Windows.Forms.ToolBarButton();
			this.tbbAnalyze = new System.Windows.Forms.ToolBarButton();
			this.tbbSwitchView = new System.Windows.Forms.ToolBarButton();
			this.lab1 = new System.Windows.Forms.Label();
			this.evsTimer = new System.Windows.Forms.Timer();
			this.labGameInfo = new System.Windows.Forms.TextBox();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						 this.menuItem1,
						 this.menuItem3});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						 this.miNewGame,
						 this.miSave,
						 this.miPgn,
						 this.menuItem2,
						 this.miOptions,
						 this.miAbout,
						 this.miExit});
			this.menuItem1.Text = "Game";
			// 
			// miNewGame
			// 
			this.miNewGame.Index = 0;
			this.miNewGame.Text = "New";
			this.miNewGame.Click += new System.EventHandler(this.miNewGame_Click);
			// 
			// miSave
			// 
			this.miSave.Index = 1;
			this.miSave.Text = "Save";
			this.miSave.Click += new System.EventHandler(this.miSave_Click);
			// 
			// miPgn
			// 
			this.miPgn.Index = 2;
			this.miPgn.Text = "PGN";
			this.miPgn.Click += new System.EventHandler(this.miPgn_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						 this.miFenLoad,
						 this.miFenSave});
			this.menuItem2.Text = "FEN";
			// 
			// miFenLoad
			// 
			this.miFenLoad.Index = 0;
			this.miFenLoad.Text = "Load";
			this.miFenLoad.Click += new System.EventHandler(this.miFenLoad_Click);
			// 
			// miFenSave
			// 
			this.miFenSave.Index = 1;
			this.miFenSave.Text = "Save";
			this.miFenSave.Click += new System.EventHandler(this.miFenSave_Click);
			// 
			// miOptions
			// 
			this.miOptions.Index = 4;
			this.miOptions.Text = "Options";
			this.miOptions.Click += new System.EventHandler(this.miOptions_Click);
			// 
			// miAbout
			// 
			this.miAbout.Index = 5;
			this.miAbout.Text = "About";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			// 
			// miExit
			// 
			this.miExit.Index = 6;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						 this.miSetupBoard,
						 this.menuItem4});
			this.menuItem3.Text = "Edit";
			// 
			// miSetupBoard
			// 
			this.miSetupBoard.Index = 0;
			this.miSetupBoard.Text = "Setup board";
			this.miSetupBoard.Click += new System.EventHandler(this.miSetupBoard_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						 this.miGotoStart,
						 this.miGotoEnd});
			this.menuItem4.Text = "GoTo";
			// 
			// miGotoStart
			// 
			this.miGotoStart.Index = 0;
			this.miGotoStart.Text = "Start";
			this.miGotoStart.Click += new System.EventHandler(this.miGotoStart_Click);
			// 
			// miGotoEnd
			// 
			this.miGotoEnd.Index = 1;
			this.miGotoEnd.Text = "End";
			this.miGotoEnd.Click += new System.EventHandler(this.miGotoEnd_Click);
			// 
			// ilButtons
			// 
			this.ilButtons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.ilButtons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.ilButtons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.ilButtons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.ilButtons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.ilButtons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.ilButtons.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// tbMain
			// 
			this.tbMain.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					  this.tbbBack,
																					  this.tbbForward,
																					  this.tbbSwitchSides,
																					  this.tbbForceMove,
																					  this.tbbAnalyze,
																					  this.tbbSwitchView});
			this.tbMain.ImageList = this.ilButtons;
			// Below the board, where the Pocket PC shows it beside the menu.
			this.tbMain.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tbMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbMain_ButtonClick);
			// 
			// tbbBack
			// 
			this.tbbBack.ImageIndex = 2;
			// 
			// tbbForward
			// 
			this.tbbForward.ImageIndex = 3;
			// 
			// tbbSwitchSides
			// 
			this.tbbSwitchSides.ImageIndex = 1;
			// 
			// tbbForceMove
			// 
			this.tbbForceMove.ImageIndex = 0;
			// 
			// tbbAnalyze
			// 
			this.tbbAnalyze.ImageIndex = 4;
			this.tbbAnalyze.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// tbbSwitchView
			// 
			this.tbbSwitchView.ImageIndex = 5;
			this.tbbSwitchView.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			// 
			// lab1
			// 
			this.lab1.Location = new System.Drawing.Point(0, 240);
			this.lab1.Size = new System.Drawing.Size(256, 16);
			// 
			// evsTimer
			// 
			this.evsTimer.Enabled = true;
			// 
			// labGameInfo
			// 
			this.labGameInfo.BackColor = System.Drawing.Color.White;
			this.labGameInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular);
			this.labGameInfo.Location = new System.Drawing.Point(152, 48);
			this.labGameInfo.Multiline = true;
			this.labGameInfo.ReadOnly = true;
			this.labGameInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.labGameInfo.Size = new System.Drawing.Size(96, 128);
			this.labGameInfo.Text = "";
			this.labGameInfo.Visible = false;
			// Click, not GotFocus: only then does SelectionStart hold the tapped position.
			this.labGameInfo.Click += new System.EventHandler(this.labGameInfo_Click);
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(250, 456);
			this.ControlBox = false;
			this.Controls.Add(this.labGameInfo);
			this.Controls.Add(this.lab1);
			this.Controls.Add(this.tbMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "Brivalio Chess";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.GotFocus += new System.EventHandler(this.MainForm_GotFocus);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
			this.LostFocus += new System.EventHandler(this.MainForm_LostFocus);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);

		}
		#endregion

		BoardPainter boardPainter=new BoardPainter();
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
				boardPainter.paintBackGround(pevent.Graphics, Color.White, this.ClientSize);
		}
		private void MainForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			boardPainter.paintBoard(e.Graphics, game.iEng);
			if(melsatix.ui.UIApp.LicInfo.IsEnough)
			{
				LicenseInfo.drawRegReminder(e.Graphics,
					new Rectangle(0,0,boardPainter.Right, boardPainter.Bottom),
					Color.BlueViolet);
			}
		}
		/// <summary>
		/// Lays out the board and labels for the current view. Field size is an eighth of the
		/// shorter client side: 31 pixels at the designer's 250 by 456, or 23 in small view (93/4
		/// by integer division). Small view also places the move list right of the board and grows
		/// labPV to AnalyzePVCount. Labels are never removed, only hidden.
		/// </summary>
		void setupViewParameter()
		{
			bool fSmall=BrivalioApp.Options.fSmallView;
			int pvCount=1;
			labGameInfo.Visible=fSmall;

			boardPainter.FieldSize=Math.Min(ClientSize.Width,ClientSize.Height)/8;

			if(fSmall)
			{
				pvCount=BrivalioApp.Options.EngineParams.AnalyzePVCount;

				// Grows the array only, keeping the existing labels and adding new ones to
				// Controls.
				if(labPV.Length<pvCount)
				{
					Label[] lp=new Label[pvCount];
					for(int i=0;i<lp.Length;i++)
					{
						if(i<labPV.Length)
							lp[i]=labPV[i];
						else
						{
							Label l=new Label();
							this.Controls.Add(l);
							lp[i]=l;
						}
					}
					labPV=lp;
				}
				boardPainter.FieldSize=boardPainter.FieldSize*3/4;
				labGameInfo.Bounds=new Rectangle(boardPainter.Right,0,ClientSize.Width-boardPainter.Right, boardPainter.Bottom);
			}

			lab1.Size=new Size(Width, LabHeight);
			lab1.Top=boardPainter.Bottom;

			for(int i=0;i<labPV.Length;i++)
			{
				labPV[i].Visible=i<pvCount;
				if(i<pvCount)
				{
					labPV[i].Size=new Size(Width, LabHeight);
					labPV[i].Top=boardPainter.Bottom+(i+1)*LabHeight;
				
				}
			}
			Invalidate();
		}



		/// <summary>
		/// Given to redo as delQueryMove; shows a modal choice among the candidate moves and
		/// returns the form's Result as the pick.
		/// </summary>
		int queryMove(MoveNode[] moves)
		{
			NextMoveSelForm nmsf=new NextMoveSelForm(this,moves);
			nmsf.ShowDialog();

			return nmsf.Result;
		}


		/// <summary>
		/// Turning Analyze off stops and drains the engine; turning it on only sets the option, and
		/// idleCall starts the search on a later idle call. Force move starts the engine when it is
		/// idle. Otherwise it stops the engine with fIgnoreMove false, so a best move delivered
		/// during the drain is still played.
		/// </summary>
		private void tbMain_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if( e.Button==tbbSwitchSides)
			{
				boardPainter.invert();
				Invalidate();
				return;
			}
			if(e.Button==tbbAnalyze)
			{
				bool f=e.Button.Pushed;
				if(f==false)
				{
					stopAndWait(true);
				}
				BrivalioApp.Options.fAnalyze=f;
			}

			if( e.Button==tbbForceMove)
			{
				if(!game.isComputing)
					goMove();
				else
					stopAndWait(false);
				Invalidate();
			}
			if(e.Button==tbbBack)
			{
				stopAndWait(true);
				game.undo();
				Invalidate();
			}
			if(e.Button==tbbForward)
			{
				stopAndWait(true);
				game.redo(delQueryMove);
				Invalidate();
			}
			if(e.Button==tbbSwitchView)
			{
				BrivalioApp.Options.fSmallView = !BrivalioApp.Options.fSmallView;
				setupViewParameter();
			}
		}
		/// <summary>
		/// Maps board coordinates to an algebraic square, so (4,3) gives e4. A coordinate off the
		/// board gives an empty string, which shortens the move string passed to game.move.
		/// </summary>
		string pointToField(Point p)
		{
			string f=String.Empty;
			if(p.X<0 || p.X>7)
				return f;
			if(p.Y<0 || p.Y>=8)
				return f;

			f+=new string((char)('a'+p.X),1);
			f+=new string((char)('1'+p.Y),1);

			
			return f;
		}
		/// <summary>
		/// Stops the engine and drains queued engine callbacks so no stale result arrives after the
		/// caller changes the position. While draining, fIgnoreMove makes notifyBestMove discard a
		/// best move instead of playing it; the flag is cleared again before returning.
		/// </summary>
		public void stopAndWait(bool fIgnoreMove)
		{
			this.fIgnoreMove=fIgnoreMove;
			game.stop();
			Evs.removeUnimportant();
			Evs.processCalls();
			Evs.invokeAsync(dummyCallback, null);
			this.fIgnoreMove=false;
		}

		/// <summary>
		/// Drag mode only. When fillField reports a square under the press, from receives it and
		/// the piece there starts following the pointer until MouseUp.
		/// </summary>
		private void MainForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(BrivalioApp.Options.DragAndDrop && boardPainter.fillField(e.X, e.Y, ref from))
			{
				Graphics gr=this.CreateGraphics();
				boardPainter.startAnimate(gr,new Point(e.X,e.Y),from, game.iEng.getPieceAt(from.X,from.Y));
				gr.Dispose();
			}
		}
		

		/// <summary>
		/// A null LocalEndStatusString means play goes on; otherwise the status is shown in a
		/// message box and true is returned.
		/// </summary>
		bool hasGameEnded()
		{
			string s=game.LocalEndStatusString;
			if(s==null)
				return false;

			MessageBox.Show(s);
			return true;
		}

		/// <summary>
		/// Idle hook of the event system. In analysis mode it restarts the search whenever the
		/// engine is idle and the game goes on, and stops it once the game has ended.
		/// </summary>
		void idleCall(object[] args)
		{
			if(!BrivalioApp.Options.fAnalyze)
				return;
			if(game.isComputing)
			{
				if(game.EndStatus!=GameEndStatus.None)
					stopAndWait(true);
				return;
			}

			if(game.EndStatus==GameEndStatus.None)
				game.go(null);
		
		}
		/// <summary>
		/// Clears the PV labels and shows "Thinking..." when no engine lines will replace it. It
		/// starts the clock for the side to move, with analysis passing a null time control
		/// instead. In an untagged game the side to move is tagged as Brivalio Chess and the other
		/// as CeUtil.Owner.
		/// </summary>
		void goMove()
		{
			for(int i=0;i<labPV.Length;i++)
				labPV[i].Text=null;

			if(!BrivalioApp.Options.fAnalyze && !BrivalioApp.Options.ShowThinking)
				labPV[0].Text="Thinking...";

			TimeControl tc=BrivalioApp.Options.TControl;
			if(BrivalioApp.Options.fAnalyze)
				tc=null;
			else
				tc.start(game.SideToMove, game.MoveNumber);

			if(game.EndStatus!=GameEndStatus.None)
			{
				return;
			}

			if(currentGame.getTag("White")==null)
			{
				string fs = game.SideToMove==ColorEnum.White?"White":"Black";
				string ms = game.SideToMove==ColorEnum.Black?"White":"Black";
				currentGame.setTag(ms, melsatix.ce.CeUtil.Owner);
				currentGame.setTag(fs, "Brivalio Chess");
			}

			game.go(tc);
		}

		PieceEnum promoteQuery()
		{
			PromoSelForm psf=new PromoSelForm();
			psf.SideColor=game.SideToMove;
			psf.ShowDialog();

			return psf.PromotePiece;
		}

		Game.VariantType variantQuery()
		{		
			VarSelForm vsf=new VarSelForm(this);
			vsf.ShowDialog();

			return vsf.Result;
		}

		/// <summary>
		/// In drag mode each release completes a move; in tap mode only every second tap does. An
		/// illegal move just repaints. After a legal one, the engine is drained, ignoring its move
		/// only when analysing, and the board is redrawn at once. goMove then starts the reply
		/// unless the game ended or analysis is on.
		/// </summary>
		private void MainForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			boardPainter.fillField(e.X,e.Y,ref to);
			boardPainter.stopAnimate();
			if(!BrivalioApp.Options.DragAndDrop)
			{
				// Tap input: the first tap picks the piece's square, the second its target.
				fTapped=!fTapped;
				if(fTapped)
				{
					from=to;
					return;
				}
			}

			string move=pointToField(from)+pointToField(to);
			if(!game.move(move, new Game.PromoteQueryDelegate(promoteQuery)))
			{
				Invalidate();
				return;
			}

			stopAndWait(BrivalioApp.Options.fAnalyze);

			Invalidate();
			Update();

			if(hasGameEnded())
				return;
			if(!BrivalioApp.Options.fAnalyze)
				goMove();
		}

		private void miNewGame_Click(object sender, System.EventArgs e)
		{
			newGame();
			Invalidate();
		}
		/// <summary>
		/// Hides Control.Invalidate, so each repaint requested here also refreshes the move list,
		/// the side to move in labPV[0] and the players in lab1. Calls made through a Control
		/// reference reach only the base method and skip this refresh.
		/// </summary>
		public new void Invalidate()
		{
			if(Evs!=null)
				Evs.invokeAsync(dummyCallback, null);

			base.Invalidate();
			if(game==null)
				return;



			setGameInfo();

			string status=game.SideToMove==ColorEnum.White?"White":"Black";
			labPV[0].Text=status+" to move";

			if(currentGame!=null)
			{
				lab1.Text=String.Format("{0} - {1}", currentGame.getTag("White"), currentGame.getTag("Black"));
			}

			for(int i=1;i<labPV.Length;i++)
				labPV[i].Text=null;
			Update();
		}

		/// <summary>
		/// Options are saved first. The engine is drained and its thread ended before the event
		/// system is stopped and LicInfo closed.
		/// </summary>
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			melsatix.ui.UIApp.saveOptions(BrivalioApp.Options);

			stopAndWait(true);
			game.endThread();
			Thread.Sleep(20);
			Evs.stop();

			melsatix.ui.UIApp.LicInfo.close();
		}


		/// <summary>
		/// On OK the dialog's values are written into the existing TControl object, and the skin
		/// and layout are applied again.
		/// </summary>
		private void miOptions_Click(object sender, System.EventArgs e)
		{
			stopAndDisableAnalyze();
			OptionsForm optDlg=new OptionsForm();
			optDlg.BoardOptions=BrivalioApp.Options.BoardOptions;
			// The dialog edits a copy of the level, so Cancel leaves it as it was.
			TimeControl tc=new TimeControl();
			tc.Type=BrivalioApp.Options.TControl.Type;
			tc.MoveTime=BrivalioApp.Options.TControl.MoveTime;
			tc.SearchPly=BrivalioApp.Options.TControl.SearchPly;
			optDlg.init(tc);
			optDlg.ShowDialog();
			if(optDlg.DialogResult==DialogResult.OK)
			{
				optDlg.setValues(BrivalioApp.Options.TControl);
				BrivalioApp.initSkin();
				setupViewParameter();
			}
			optDlg.Dispose();

		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Any exception while reading or parsing, including an empty file, falls back to the
		/// starting position with a message. DataPath changes only after a successful load.
		/// </summary>
		private void miFenLoad_Click(object sender, System.EventArgs e)
		{
			stopAndDisableAnalyze();

			System.Windows.Forms.OpenFileDialog ofd=new System.Windows.Forms.OpenFileDialog();
			ofd.Filter="Fen Files (*.fen)|*.fen|All Files (*.*)|*.*";
			ofd.InitialDirectory=BrivalioApp.Options.DataPath;

			
			if(ofd.ShowDialog()!=DialogResult.OK)
				return;

			try
			{

				StreamReader sr=new StreamReader(ofd.FileName, Encoding.ASCII);
				string fenstr=sr.ReadToEnd();
				sr.Close();
				fenstr=fenstr.Trim();
				if(fenstr.Length==0)
					throw new ChessException();

				game.init(fenstr);

				FileInfo fi= new FileInfo(ofd.FileName);
				BrivalioApp.Options.DataPath=fi.DirectoryName;
			}
			catch(Exception)
			{
				game.init();
				MessageBox.Show("Error reading FEN");
			}
			Invalidate();
		}

		/// <summary>
		/// Writes the current FEN as one ASCII line and remembers the chosen folder as DataPath for
		/// the next dialog.
		/// </summary>
		private void miFenSave_Click(object sender, System.EventArgs e)
		{
			stopAndDisableAnalyze();
			System.Windows.Forms.SaveFileDialog sfd=new System.Windows.Forms.SaveFileDialog();
			sfd.Filter="Fen Files (*.fen)|*.fen|All Files (*.*)|*.*";
			sfd.InitialDirectory=BrivalioApp.Options.DataPath;
			if(sfd.ShowDialog()!=DialogResult.OK)
				return;

			StreamWriter sw=new StreamWriter(sfd.FileName, false,Encoding.ASCII);
			sw.WriteLine(game.getFenString());
			sw.Close();
			FileInfo fi= new FileInfo(sfd.FileName);
			BrivalioApp.Options.DataPath=fi.DirectoryName;
		}

		/// <summary>
		/// The editor starts from the current FEN and move number; only OK replaces the position.
		/// </summary>
		private void miSetupBoard_Click(object sender, System.EventArgs e)
		{
			stopAndDisableAnalyze();
			BoardSetupForm bsf=new BoardSetupForm();
			bsf.FenString=game.iEng.getFenString();
			bsf.MoveNumber=game.MoveNumber;
			bsf.ShowDialog();
			if(bsf.DialogResult==DialogResult.OK)
				game.init(bsf.FenString,bsf.MoveNumber);
			bsf.Dispose();
			Invalidate();
		}

		private void miGotoStart_Click(object sender, System.EventArgs e)
		{
			stopAndWait(true);
			// A null node jumps to the starting position.
			game.jump(null);
			Invalidate();
		}

		private void miGotoEnd_Click(object sender, System.EventArgs e)
		{
			stopAndWait(true);
			game.jump(game.findLast());
			Invalidate();
		}

		private void miAbout_Click(object sender, System.EventArgs e)
		{
			// Blocks re-entry while the about box is open.
			if(fInAbout)
				return;
			stopAndDisableAnalyze();
			fInAbout=true;
			melsatix.ui.UIApp.showAboutBox();
			fInAbout=false;

		}
		bool fInAbout=false;

		/// <summary>
		/// An index outside the database range, such as a negative one, leaves the current game
		/// untouched.
		/// </summary>
		private void miPgn_Click(object sender, System.EventArgs e)
		{
			stopAndDisableAnalyze();
			PgnForm pgnf=new PgnForm();
			melsatix.ui.UIHelper.showDialogFormHideParent(pgnf,this);

			int i=pgnf.SelectedIndex;
			if(i<0||i>=BrivalioApp.CurrentDb.Count)
				return;
			currentGame=BrivalioApp.CurrentDb[i];
			game.init((GameInfo)currentGame);
			Invalidate();
		}

		private void MainForm_LostFocus(object sender, System.EventArgs e)
		{

		}
		/// <summary>
		/// Used before dialogs, so idleCall cannot restart a search while one is open. It also
		/// releases the toolbar toggle to match the option.
		/// </summary>
		void stopAndDisableAnalyze()
		{
			stopAndWait(true);
			BrivalioApp.Options.fAnalyze=false;
			tbbAnalyze.Pushed=false;
		}

		private void miSave_Click(object sender, System.EventArgs e)
		{
			stopAndDisableAnalyze();
			GameInfoForm gif=new GameInfoForm(currentGame);

			melsatix.ui.UIHelper.showDialogFormHideParent(gif,this);
			
		}

		/// <summary>
		/// Passes every pointer move to animateTo, whatever the input mode, with a Graphics created
		/// and disposed per event.
		/// </summary>
		private void MainForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Graphics gr=this.CreateGraphics();
			boardPainter.animateTo(gr,new Point(e.X,e.Y),game.iEng);
			gr.Dispose();
		}


		private void MainForm_GotFocus(object sender, System.EventArgs e)
		{
			// Hides the soft input panel whenever the board window gains focus.
			melsatix.ce.CeUtil.showSip(false);
		}
	}
}
