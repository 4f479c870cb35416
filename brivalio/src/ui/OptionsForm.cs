/*
 * Runs an options dialog that edits the engine time control, a few engine and display flags, and
 * the board colors and piece set, drawing a live preview of the chosen skin. The caller assigns
 * BoardOptions first and then calls init, which reads BoardOptions.ChessSetIdx, keeps the
 * TimeControl, fills every control and creates the skin. While the dialog is open, control events
 * change tc and BoardOptions and call colorChanged, which pushes the colors into the skin and
 * repaints the preview. setValues writes the edited state back into a TimeControl and
 * BrivalioApp.Options, and closing the form disposes the skin.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using brivalio.engine;
using brivalio.ui.skin;
using brivalio.local;

namespace brivalio.ui
{
	/// <summary>
	/// Options dialog for game and board settings
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.CheckBox cbShowThinking;
		private System.Windows.Forms.CheckBox cbBlunder;
		private System.Windows.Forms.NumericUpDown nudPVCount;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tpGame;
		private System.Windows.Forms.TabPage tpColor;
		private System.Windows.Forms.Button btColWhite;
		private System.Windows.Forms.Button btColBlack;
		private System.Windows.Forms.Button btDefaultColor;
		/// <summary> Time control setup for engine </summary>
		private TimeControl tc;
		/// <summary> Information about 2D board skin </summary>
		public SkinParameter boardOptions;
		/// <summary> Accesor for boardOptions skin parameters </summary>
		public SkinParameter BoardOptions
		{
			// Returns the stored object itself, so statements such as BoardOptions.WhiteFieldColor
			// = x change the dialog's own copy directly.
			get { return boardOptions; }
			// Stores the object returned by Clone instead of the caller's object, so edits act on
			// that clone; setValues hands it back through BrivalioApp.Options.BoardOptions.
			set { boardOptions = value.Clone () as SkinParameter; }
		}
		/// <summary>
		/// Renders the pieces for the preview. It is created in init or when the piece set changes,
		/// and is disposed and cleared when the form closes.
		/// </summary>
		private skin.ISkin skin;
		private System.Windows.Forms.Button btBlueVelvet;
		private System.Windows.Forms.Button btGreenTrees;
		private System.Windows.Forms.Button btInsane;
		private System.Windows.Forms.RadioButton rbFixedPly;
		private System.Windows.Forms.RadioButton rbTimePerMove;
		private System.Windows.Forms.Label labInfo;
		private System.Windows.Forms.NumericUpDown nudHashSize;
		private System.Windows.Forms.ComboBox cbChessSet;
		private System.Windows.Forms.Button btWhitePieces;
		private System.Windows.Forms.Button btBlackPieces;
		private System.Windows.Forms.Label labPieceSet;
		private System.Windows.Forms.Label labPvCount;
		private System.Windows.Forms.Label labHtSize;
		private System.Windows.Forms.Label labLevelType;
		private System.Windows.Forms.Label labPredefined;
		private System.Windows.Forms.CheckBox cbDragAndDrop;
		private System.Windows.Forms.NumericUpDown nudMoveTime;
		/// <summary>
		/// Preview strip on the Colors tab. It is created in the constructor rather than in
		/// InitializeComponent and is drawn by ctlSqPreview_Paint.
		/// </summary>
		private Control ctlSqPreview;

		/// <summary>
		/// Optionen Constructor
		/// </summary>
		public OptionsForm ()
		{
			// Must run first, because the lines below set texts on the controls it creates and
			// read their positions.
			InitializeComponent ();
			// German texts overwrite the English ones set in InitializeComponent. Any other
			// language keeps the English texts.
			if (loc.L.Culture.TwoLetterISOLanguageName == "de") {
				btBlackPieces.Text = "Schwarze Steine";
				btWhitePieces.Text = "Weiße Steine";
				btColBlack.Text =  "Schwarze Felder";
				btColWhite.Text = "Weiße Felder";
				btBlueVelvet.Text = "Blaues Wunder";
				btDefaultColor.Text = "Standard";
				btInsane.Text = "Abgedreht";
				btGreenTrees.Text = "Grüne Wiese";
				labPieceSet.Text = "Figurenset:";
				labPredefined.Text = "Vordefiniert";
				labHtSize.Text = "Hashtabellengröße (KB):";
				labPvCount.Text = "Hauptvarianten bei Analyse:";
				labLevelType.Text = "Spieltyp:";
				rbFixedPly.Text = "Feste Tiefe";
				rbTimePerMove.Text = "Zeit pro Zug";
				cbBlunder.Text = "Computer macht Fehler";
				cbShowThinking.Text = "Berechnungen anzeigen";
				tpColor.Text = "Farbe";
				tpGame.Text = "Spiel";
				cbDragAndDrop.Text = "Zugeingabe durch Ziehen und Ablegen";
			}
			// The item order fixes the indexes: 0 is the bitmap set and 1 is the font set.
			// SelectedIndex is stored as ChessSetIdx, and colorChanged disables the piece color
			// buttons at index 0.
			cbChessSet.Items.Add (loc.L.format ("Bitmap§de:Bild"));
			cbChessSet.Items.Add (loc.L.format ("Font §de:Schriftart"));
			melsatix.ui.UIHelper.addSipWatcher (nudPVCount);
			melsatix.ui.UIHelper.addSipWatcher (nudMoveTime);
			melsatix.ui.UIHelper.addSipWatcher (nudHashSize);
			// The strip spans from the left edge of the light-squares button to the right edge of
			// the dark-squares button, from 8 to 232, so it is 224 wide. Its height is
			// btBlackPieces.Top - 8 = 64. The paint handler then uses cells of 224 / 8 = 28, so
			// its two rows take 56 of the 64.
			ctlSqPreview = new Control ();
			ctlSqPreview.Location = new Point (btColWhite.Left, 4);
			ctlSqPreview.Size = new Size (btColBlack.Right - btColWhite.Left, btBlackPieces.Top - 8);
			ctlSqPreview.Paint += new PaintEventHandler (ctlSqPreview_Paint);
			tpColor.Controls.Add (ctlSqPreview);
			melsatix.ui.UIHelper.addOKCancel (this, "options");
		}

		/// <summary>
		/// Requires skin to be non-null, so it only works after init or after a piece-set change.
		/// Invalidate makes the preview repaint with the colors just passed to setParam.
		/// </summary>
		void colorChanged ()
		{
			skin.setParam (BoardOptions);
			btBlackPieces.Enabled = BoardOptions.ChessSetIdx != 0;
			btWhitePieces.Enabled = BoardOptions.ChessSetIdx != 0;
			ctlSqPreview.Invalidate ();
		}

		/// <summary>
		/// check is true only when called from init, to select the matching radio button. The radio
		/// handler passes false because its button is already checked. The same numeric box holds
		/// plies or whole seconds, depending on tc.Type.
		/// </summary>
		void initTc (bool check)
		{
			switch (tc.Type) {
			case TimeControlTypeEnum.PLYCONTROLLER:
				if (check)
					rbFixedPly.Checked = true;
				labInfo.Text = loc.L.format ("Ply:§de:Halbzüge:");
				// Setting Value raises nudMoveTime_ValueChanged, which writes the same ply count
				// back into tc. A value outside 0..10000 throws.
				nudMoveTime.Value = tc.SearchPly;
				break;

			case TimeControlTypeEnum.TIMEPERMOVE:
				if (check)
					rbTimePerMove.Checked = true;
				labInfo.Text = loc.L.format ("Time in seconds:§de:Sekunden:");
				// Shows milliseconds as seconds. The value-changed handler writes seconds × 1000
				// back, so from then on the dialog keeps MoveTime in whole seconds.
				nudMoveTime.Value = tc.MoveTime / 1000;
				break;
			}
		}

		/// <summary>
		/// set values from calling module
		/// </summary>
		/// <param name="tc">timecontrol</param>
		public void init (TimeControl tc)
		{
			// Stored so the radio and numeric handlers can change it. setValues later copies its
			// fields out.
			this.tc = tc;
			// BoardOptions must already be set here. Changing SelectedIndex raises
			// cbChessSet_SelectedIndexChanged, which creates the skin, so the null check below
			// only creates one when no skin exists yet.
			cbChessSet.SelectedIndex = BoardOptions.ChessSetIdx;
			if (skin == null)
				skin = SkinParameter.createSkin (BoardOptions.ChessSetIdx);
			// Must come after tc is stored, because it reads tc.Type and setting the radio button
			// or the box value raises handlers that write into tc.
			initTc (true);
			colorChanged ();
			cbShowThinking.Checked = BrivalioApp.Options.ShowThinking;
			cbBlunder.Checked = BrivalioApp.Options.EngineParams.EasyMode;
			setBlunder (BrivalioApp.Options.EngineParams.EasyMode);
			// NumericUpDown throws if a stored value lies outside its range: 1..7 for the PV count
			// and 32..64000 for the hash size, as set in InitializeComponent.
			nudPVCount.Value = BrivalioApp.Options.EngineParams.AnalyzePVCount;
			nudHashSize.Value = BrivalioApp.Options.EngineParams.HashTableSizeKB;
			cbDragAndDrop.Checked = BrivalioApp.Options.DragAndDrop;
		}

		void setBlunder (bool b)
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent ()
		{
			this.labInfo = new System.Windows.Forms.Label ();
			this.mainMenu1 = new System.Windows.Forms.MainMenu ();
			this.cbShowThinking = new System.Windows.Forms.CheckBox ();
			this.cbBlunder = new System.Windows.Forms.CheckBox ();
			this.labPvCount = new System.Windows.Forms.Label ();
			this.nudPVCount = new System.Windows.Forms.NumericUpDown ();
			this.tabControl1 = new System.Windows.Forms.TabControl ();
			this.tpGame = new System.Windows.Forms.TabPage ();
			this.cbDragAndDrop = new System.Windows.Forms.CheckBox ();
			this.nudHashSize = new System.Windows.Forms.NumericUpDown ();
			this.labHtSize = new System.Windows.Forms.Label ();
			this.labLevelType = new System.Windows.Forms.Label ();
			this.rbFixedPly = new System.Windows.Forms.RadioButton ();
			this.rbTimePerMove = new System.Windows.Forms.RadioButton ();
			this.tpColor = new System.Windows.Forms.TabPage ();
			this.btBlackPieces = new System.Windows.Forms.Button ();
			this.btWhitePieces = new System.Windows.Forms.Button ();
			this.cbChessSet = new System.Windows.Forms.ComboBox ();
			this.labPieceSet = new System.Windows.Forms.Label ();
			this.btInsane = new System.Windows.Forms.Button ();
			this.btGreenTrees = new System.Windows.Forms.Button ();
			this.btBlueVelvet = new System.Windows.Forms.Button ();
			this.btDefaultColor = new System.Windows.Forms.Button ();
			this.btColBlack = new System.Windows.Forms.Button ();
			this.labPredefined = new System.Windows.Forms.Label ();
			this.btColWhite = new System.Windows.Forms.Button ();
			this.nudMoveTime = new System.Windows.Forms.NumericUpDown ();
			// 
			// labInfo
			// 
			this.labInfo.Location = new System.Drawing.Point (4, 56);
			this.labInfo.Size = new System.Drawing.Size (132, 16);
			// 
			// cbShowThinking
			// 
			this.cbShowThinking.Location = new System.Drawing.Point (4, 112);
			this.cbShowThinking.Size = new System.Drawing.Size (164, 16);
			this.cbShowThinking.Text = "Show thinking";
			// 
			// cbBlunder
			// 
			this.cbBlunder.Location = new System.Drawing.Point (4, 88);
			this.cbBlunder.Size = new System.Drawing.Size (228, 16);
			this.cbBlunder.Text = "Computer blunders";
			this.cbBlunder.CheckStateChanged += new System.EventHandler (this.cbBlunder_CheckStateChanged);
			// 
			// labPvCount
			// 
			this.labPvCount.Location = new System.Drawing.Point (4, 136);
			this.labPvCount.Size = new System.Drawing.Size (164, 16);
			this.labPvCount.Text = "PV Count for analysis:";
			// 
			// nudPVCount
			// 
			this.nudPVCount.Location = new System.Drawing.Point (176, 136);
			// The analysis PV count is limited to 1..7 and starts at 1.
			this.nudPVCount.Maximum = new System.Decimal (new int[] {
            7,
            0,
            0,
            0});
			this.nudPVCount.Minimum = new System.Decimal (new int[] {
            1,
            0,
            0,
            0});
			this.nudPVCount.Size = new System.Drawing.Size (56, 20);
			this.nudPVCount.Value = new System.Decimal (new int[] {
            1,
            0,
            0,
            0});
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add (this.tpGame);
			this.tabControl1.Controls.Add (this.tpColor);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size (256, 272);
			// 
			// tpGame
			// 
			this.tpGame.Controls.Add (this.cbDragAndDrop);
			this.tpGame.Controls.Add (this.nudHashSize);
			this.tpGame.Controls.Add (this.labHtSize);
			this.tpGame.Controls.Add (this.labLevelType);
			this.tpGame.Controls.Add (this.rbFixedPly);
			this.tpGame.Controls.Add (this.rbTimePerMove);
			this.tpGame.Controls.Add (this.nudMoveTime);
			this.tpGame.Controls.Add (this.labInfo);
			this.tpGame.Controls.Add (this.cbBlunder);
			this.tpGame.Controls.Add (this.cbShowThinking);
			this.tpGame.Controls.Add (this.labPvCount);
			this.tpGame.Controls.Add (this.nudPVCount);
			this.tpGame.Location = new System.Drawing.Point (4, 22);
			this.tpGame.Size = new System.Drawing.Size (248, 246);
			this.tpGame.Text = "Game";
			// 
			// cbDragAndDrop
			// 
			this.cbDragAndDrop.Location = new System.Drawing.Point (4, 200);
			this.cbDragAndDrop.Size = new System.Drawing.Size (236, 20);
			this.cbDragAndDrop.Text = "Drag and drop move input ";
			// 
			// nudHashSize
			// 
			this.nudHashSize.Increment = new System.Decimal (new int[] {
            32,
            0,
            0,
            0});
			this.nudHashSize.Location = new System.Drawing.Point (176, 168);
			// The hash table size is limited to 32..64000 KB. The arrows step by 32, the increment
			// set just above.
			this.nudHashSize.Maximum = new System.Decimal (new int[] {
            64000,
            0,
            0,
            0});
			this.nudHashSize.Minimum = new System.Decimal (new int[] {
            32,
            0,
            0,
            0});
			this.nudHashSize.Size = new System.Drawing.Size (56, 20);
			this.nudHashSize.Value = new System.Decimal (new int[] {
            32,
            0,
            0,
            0});
			// 
			// labHtSize
			// 
			this.labHtSize.Location = new System.Drawing.Point (4, 168);
			this.labHtSize.Size = new System.Drawing.Size (148, 16);
			this.labHtSize.Text = "Hashtable size (kB): ";
			// 
			// labLevelType
			// 
			this.labLevelType.Location = new System.Drawing.Point (4, 4);
			this.labLevelType.Text = "Level type:";
			// 
			// rbFixedPly
			// 
			this.rbFixedPly.Location = new System.Drawing.Point (144, 28);
			this.rbFixedPly.Size = new System.Drawing.Size (88, 20);
			this.rbFixedPly.Text = "Fixed depth";
			this.rbFixedPly.CheckedChanged += new System.EventHandler (this.rbGameType_CheckedChanged);
			// 
			// rbTimePerMove
			// 
			this.rbTimePerMove.Location = new System.Drawing.Point (4, 28);
			this.rbTimePerMove.Size = new System.Drawing.Size (116, 20);
			this.rbTimePerMove.Text = "Time per move";
			this.rbTimePerMove.CheckedChanged += new System.EventHandler (this.rbGameType_CheckedChanged);
			// 
			// tpColor
			// 
			this.tpColor.Controls.Add (this.btBlackPieces);
			this.tpColor.Controls.Add (this.btWhitePieces);
			this.tpColor.Controls.Add (this.cbChessSet);
			this.tpColor.Controls.Add (this.labPieceSet);
			this.tpColor.Controls.Add (this.btInsane);
			this.tpColor.Controls.Add (this.btGreenTrees);
			this.tpColor.Controls.Add (this.btBlueVelvet);
			this.tpColor.Controls.Add (this.btDefaultColor);
			this.tpColor.Controls.Add (this.btColBlack);
			this.tpColor.Controls.Add (this.labPredefined);
			this.tpColor.Controls.Add (this.btColWhite);
			this.tpColor.Location = new System.Drawing.Point (4, 22);
			this.tpColor.Size = new System.Drawing.Size (248, 246);
			this.tpColor.Text = "Colors";
			// 
			// btBlackPieces
			// 
			this.btBlackPieces.Location = new System.Drawing.Point (128, 72);
			this.btBlackPieces.Size = new System.Drawing.Size (104, 20);
			this.btBlackPieces.Text = "Black pieces";
			this.btBlackPieces.Click += new System.EventHandler (this.btBlackPieces_Click);
			// 
			// btWhitePieces
			// 
			this.btWhitePieces.Location = new System.Drawing.Point (8, 72);
			this.btWhitePieces.Size = new System.Drawing.Size (104, 20);
			this.btWhitePieces.Text = "White pieces";
			this.btWhitePieces.Click += new System.EventHandler (this.btWhitePieces_Click);
			// 
			// cbChessSet
			// 
			this.cbChessSet.Location = new System.Drawing.Point (144, 212);
			this.cbChessSet.Size = new System.Drawing.Size (92, 21);
			this.cbChessSet.SelectedIndexChanged += new System.EventHandler (this.cbChessSet_SelectedIndexChanged);
			// 
			// labPieceSet
			// 
			this.labPieceSet.Location = new System.Drawing.Point (8, 216);
			this.labPieceSet.Size = new System.Drawing.Size (100, 16);
			this.labPieceSet.Text = "Piece Set:";
			// 
			// btInsane
			// 
			this.btInsane.Location = new System.Drawing.Point (128, 184);
			this.btInsane.Size = new System.Drawing.Size (104, 20);
			this.btInsane.Text = "Insane";
			this.btInsane.Click += new System.EventHandler (this.btInsane_Click);
			// 
			// btGreenTrees
			// 
			this.btGreenTrees.Location = new System.Drawing.Point (8, 184);
			this.btGreenTrees.Size = new System.Drawing.Size (104, 20);
			this.btGreenTrees.Text = "Green Trees";
			this.btGreenTrees.Click += new System.EventHandler (this.btGreenTrees_Click);
			// 
			// btBlueVelvet
			// 
			this.btBlueVelvet.Location = new System.Drawing.Point (128, 152);
			this.btBlueVelvet.Size = new System.Drawing.Size (104, 20);
			this.btBlueVelvet.Text = "Blue Velvet";
			this.btBlueVelvet.Click += new System.EventHandler (this.btBlueVelvet_Click);
			// 
			// btDefaultColor
			// 
			this.btDefaultColor.Location = new System.Drawing.Point (8, 152);
			this.btDefaultColor.Size = new System.Drawing.Size (104, 20);
			this.btDefaultColor.Text = "Default";
			this.btDefaultColor.Click += new System.EventHandler (this.btDefaultColor_Click);
			// 
			// btColBlack
			// 
			this.btColBlack.Location = new System.Drawing.Point (128, 96);
			this.btColBlack.Size = new System.Drawing.Size (104, 20);
			this.btColBlack.Text = "Dark squares";
			this.btColBlack.Click += new System.EventHandler (this.btColSquare_Click);
			// 
			// labPredefined
			// 
			this.labPredefined.Location = new System.Drawing.Point (8, 128);
			this.labPredefined.Size = new System.Drawing.Size (80, 16);
			this.labPredefined.Text = "Predefined:";
			// 
			// btColWhite
			// 
			this.btColWhite.Location = new System.Drawing.Point (8, 96);
			this.btColWhite.Size = new System.Drawing.Size (104, 20);
			this.btColWhite.Text = "Light squares";
			this.btColWhite.Click += new System.EventHandler (this.btColSquare_Click);
			// 
			// nudMoveTime
			// 
			this.nudMoveTime.Location = new System.Drawing.Point (176, 56);
			// One box serves both modes, so its 0..10000 range applies to plies and to seconds
			// alike. 10000 seconds becomes 10,000,000 ms in tc.MoveTime.
			this.nudMoveTime.Maximum = new System.Decimal (new int[] {
            10000,
            0,
            0,
            0});
			this.nudMoveTime.Size = new System.Drawing.Size (56, 20);
			this.nudMoveTime.ValueChanged += new System.EventHandler (this.nudMoveTime_ValueChanged);
			// 
			// OptionsForm
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size (246, 295);
			this.Controls.Add (this.tabControl1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "Brivalio Options";
			// Closing the form releases the preview skin; see Options_Closing.
			this.Closing += new System.ComponentModel.CancelEventHandler (this.Options_Closing);
		}

		/// <summary>
		/// Clearing the field after Dispose lets a later init on the same form create a fresh skin
		/// through its null check.
		/// </summary>
		private void Options_Closing (object sender, System.ComponentModel.CancelEventArgs e)
		{
			skin.Dispose ();
			skin = null;
		}

		/// <summary>
		/// Set all remaining options with state of the options dialog
		/// </summary>
		/// <param name="tcOut"></param>
		public void setValues (TimeControl tcOut)
		{
			tcOut.Type = tc.Type;
			tcOut.MoveTime = tc.MoveTime;
			tcOut.SearchPly = tc.SearchPly;
			BrivalioApp.Options.ShowThinking = cbShowThinking.Checked;
			BrivalioApp.Options.DragAndDrop = cbDragAndDrop.Checked;
			EngineParameter ep = BrivalioApp.Options.EngineParams;
			ep.EasyMode = cbBlunder.Checked;
			ep.AnalyzePVCount = Decimal.ToInt32 (nudPVCount.Value);
			ep.HashTableSizeKB = Decimal.ToInt32 (nudHashSize.Value);
			BrivalioApp.Options.BoardOptions = BoardOptions;
		}

		private void cbBlunder_CheckStateChanged (object sender, System.EventArgs e)
		{
			setBlunder (cbBlunder.Checked);
		}

		/// <summary>
		/// Shared by both square-color buttons. sender decides whether the dark or the light square
		/// color is shown and replaced. Colors are stored as ARGB ints and converted with
		/// Color.FromArgb and ToArgb.
		/// </summary>
		private void btColSquare_Click (object sender, System.EventArgs e)
		{
			int col = BoardOptions.WhiteFieldColor;
			if (sender == btColBlack)
				col = BoardOptions.BlackFieldColor;
			Color c = melsatix.ui.UIHelper.chooseColorDialog (Color.FromArgb (col));
			if (sender == btColBlack)
				BoardOptions.BlackFieldColor = c.ToArgb ();
			else
				BoardOptions.WhiteFieldColor = c.ToArgb ();
			colorChanged ();
		}

		/// <summary>
		/// Replaces the whole parameter object, every field and not only the colors, with a newly
		/// constructed SkinParameter. It assigns the field directly, so no clone is made.
		/// </summary>
		private void btDefaultColor_Click (object sender, System.EventArgs e)
		{
			boardOptions = new SkinParameter ();
			colorChanged ();
		}

		/// <summary>
		/// paint the pieces in the color field
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ctlSqPreview_Paint (object sender, PaintEventArgs e)
		{
			// Draws two rows of eight cells, each w pixels square, where w is a whole eighth of
			// the strip width. With the 224-wide strip, w = 28, and cell i = 3 of row 1 lands at
			// (84, 28, 28, 28).
			Size s = ctlSqPreview.Size;
			int w = s.Width / 8;
			int d = 8;
			int col = 0;

			for (int r = 0; r < 2; r++) {
				// col flips before each cell and starts from r % 2, so neighbouring cells
				// alternate. Row 0 starts with col 1 and row 1 with col 0, which staggers the rows
				// like a board.
				col = r % 2;
				for (int i = 0; i < d; i++) {
					// odd
					col = 1 - col;
					// Piece codes run 0..6 and then wrap to 0 at i = 7. Row 1 uses the negated
					// codes.
					int piece = i % 7;
					if (r == 1)
						piece = -piece;
					// 1 - 2 * col turns col 0 and 1 into the ColorEnum values 1 and -1, the field
					// color passed to getPiece. Each bitmap is then scaled from its full size into
					// its w × w cell.
					Bitmap b = skin.getPiece ((PieceEnum)piece, (ColorEnum)(1 - 2 * col), w);
					e.Graphics.DrawImage (b, new Rectangle (i * w, r * w, w, w),
					                      new Rectangle (0, 0, b.Width, b.Height),
					                      GraphicsUnit.Pixel);
				}
			}
		}

		/// <summary>
		/// Each preset overwrites the two square colors and the two piece colors with fixed opaque
		/// ARGB values. ChessSetIdx is left as it is.
		/// </summary>
		private void btBlueVelvet_Click (object sender, System.EventArgs e)
		{
			BoardOptions.WhiteFieldColor = unchecked((int)0xFF788DD8);
			BoardOptions.BlackFieldColor = unchecked((int)0xFF614DD5);
			BoardOptions.WhitePieceColor = unchecked((int)0xFFF2EEF2);
			BoardOptions.BlackPieceColor = unchecked((int)0xFF323232);
			colorChanged ();
		}

		/// <summary>
		/// Same pattern as the other presets, with different fixed colors.
		/// </summary>
		private void btGreenTrees_Click (object sender, System.EventArgs e)
		{
			BoardOptions.WhiteFieldColor = unchecked((int)0xFF56D244);
			BoardOptions.BlackFieldColor = unchecked((int)0xFF00A600);
			BoardOptions.WhitePieceColor = unchecked((int)0xFFF5F7BB);
			BoardOptions.BlackPieceColor = unchecked((int)0xFF39391C);
			colorChanged ();
		}

		/// <summary>
		/// Same pattern as the other presets, with different fixed colors.
		/// </summary>
		private void btInsane_Click (object sender, System.EventArgs e)
		{
			BoardOptions.WhiteFieldColor = unchecked((int)0xFFF880F8);
			BoardOptions.BlackFieldColor = unchecked((int)0xFFBD428F);
			BoardOptions.WhitePieceColor = unchecked((int)0xFFFFFF80);
			BoardOptions.BlackPieceColor = unchecked((int)0xFF0000A0);
			colorChanged ();
		}

		/// <summary>
		/// Handles both radio buttons. It reads their Checked flags rather than sender, and if
		/// neither is checked tc.Type keeps its previous value. initTc then relabels the box and
		/// loads the value for the new mode.
		/// </summary>
		void rbGameType_CheckedChanged (object sender, EventArgs e)
		{
			if (rbFixedPly.Checked)
				tc.Type = TimeControlTypeEnum.PLYCONTROLLER;
			if (rbTimePerMove.Checked)
				tc.Type = TimeControlTypeEnum.TIMEPERMOVE;
			initTc (false);
		}

		/// <summary>
		/// Writes the box value only into the field for the current mode. In time mode, seconds
		/// become milliseconds, for example 15 → 15000; the field for the other mode is not
		/// touched.
		/// </summary>
		void nudMoveTime_ValueChanged (object sender, EventArgs e)
		{
			int intTime = Decimal.ToInt32 (nudMoveTime.Value);
			switch (tc.Type) {
			case TimeControlTypeEnum.PLYCONTROLLER:
				tc.SearchPly = intTime;
				break;

			case TimeControlTypeEnum.TIMEPERMOVE:
				tc.MoveTime = intTime * 1000;
				break;
			}
		}
		/// <summary>
		/// Disposes the previous skin before creating one for the new index. colorChanged then
		/// applies the current colors and enables the piece color buttons only when the index is
		/// not 0.
		/// </summary>
		void cbChessSet_SelectedIndexChanged (object sender, EventArgs e)
		{
			BoardOptions.ChessSetIdx = cbChessSet.SelectedIndex;
			if (skin != null)
				skin.Dispose ();
			skin = SkinParameter.createSkin (BoardOptions.ChessSetIdx);
			colorChanged ();
		}
		/// <summary>
		/// Reachable only when the piece set index is not 0, because colorChanged disables this
		/// button otherwise.
		/// </summary>
		void btWhitePieces_Click (object sender, EventArgs e)
		{
			int col = BoardOptions.WhitePieceColor;
			Color c = melsatix.ui.UIHelper.chooseColorDialog (Color.FromArgb (col));
			BoardOptions.WhitePieceColor = c.ToArgb ();
			colorChanged ();
		}
		/// <summary>
		/// Same as the white piece handler, but for BlackPieceColor.
		/// </summary>
		void btBlackPieces_Click (object sender, EventArgs e)
		{
			int col = BoardOptions.BlackPieceColor;
			Color c = melsatix.ui.UIHelper.chooseColorDialog (Color.FromArgb (col));
			BoardOptions.BlackPieceColor = c.ToArgb ();
			colorChanged ();
		}
	}
}
