/*
 * Dialog for building a position. Clicking a board square toggles it between empty and the
 * selected piece. Clicking the palette to its right, white in column 0 and black in column 1,
 * chooses that piece. The position lives in a private Engine, which FenString loads and reports.
 * OK rebuilds the engine from its own FEN to check the position. Abort and OK set DialogResult and
 * close. Empty reinitialises the engine.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

using brivalio.engine;
using brivalio.pgn;
using brivalio.db;
using melsatix.ce;

namespace brivalio.ui {
    public class BoardSetupForm : Form {
        private Button btAbort;
        private Button btOK;
        private CheckBox cbBlack;
        private Button btEmpty;
        private Label label1;
        private NumericUpDown nudMoveNumber;
        private MainMenu mainMenu1;

        /// <summary>
        /// When the engine throws ChessException, it is initialised with an empty string instead.
        /// That is the same call the constructor and the Empty button make.
        /// </summary>
        public string FenString {
            set {
                try {
                    engine.init(value);
                }
                catch (ChessException) {
                    engine.init("");
                }
            }
            get {
                return engine.getFenString();
            }
        }

        /// <summary>
        /// The control's range is 1 to 300, and NumericUpDown throws ArgumentOutOfRangeException
        /// for a value outside it. The engine never reads this value here.
        /// </summary>
        public int MoveNumber {
            set {
                nudMoveNumber.Value = new decimal(value);
            }
            get {
                return decimal.ToInt32(nudMoveNumber.Value);
            }
        }

        private Engine engine = new Engine();

        private BoardPainter bp = new BoardPainter();
        /// <summary>
        /// sSize sets both the board square size and the palette cell size. space is the gap
        /// between palette cells, and ox/oy are the palette's top-left corner.
        /// </summary>
        private int sSize = 22;
        private int space = 5;
        private int ox = 200;
        private int oy = 10;
        /// <summary>
        /// The piece the next click on an empty square places. The palette draws a red frame around
        /// it.
        /// </summary>
        private PieceEnum actPiece = PieceEnum.WHITE_KING;
        private System.Drawing.Pen pen = new System.Drawing.Pen(Color.Red);
        /// <summary>
        /// Row order of the palette. Only white types are listed, and black ones come from
        /// getColoredPiece.
        /// </summary>
        private static PieceEnum[] pieceOrder =
            new PieceEnum[] {
                                PieceEnum.WHITE_KING, 
                                PieceEnum.WHITE_QUEEN, 
                                PieceEnum.WHITE_ROOK, 
                                PieceEnum.WHITE_BISHOP,
                                PieceEnum.WHITE_KNIGHT,
                                PieceEnum.WHITE_PAWN
                            };

        public BoardSetupForm() {
            bp.FieldSize = sSize;
            // Places the palette just right of the board: 22 × 8 + 2 × 5 = 186.
            ox = sSize * 8 + 2 * space;
            engine.init("");
            InitializeComponent();
            SipWatcher.add(nudMoveNumber);
        }

        protected override void Dispose( bool disposing ) {
            if (disposing)
                pen.Dispose();
            base.Dispose( disposing );
        }

        #region Vom Windows Form-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.btEmpty = new System.Windows.Forms.Button();
            this.btAbort = new System.Windows.Forms.Button();
            this.cbBlack = new System.Windows.Forms.CheckBox();
            this.btOK = new System.Windows.Forms.Button();
            this.nudMoveNumber = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            // 
            // btEmpty
            // 
            this.btEmpty.Location = new System.Drawing.Point(160, 208);
            this.btEmpty.Text = "Empty";
            this.btEmpty.Click += new System.EventHandler(this.btEmpty_Click);
            // 
            // btAbort
            // 
            this.btAbort.Location = new System.Drawing.Point(88, 208);
            this.btAbort.Size = new System.Drawing.Size(56, 20);
            this.btAbort.Text = "Abort";
            this.btAbort.Click += new System.EventHandler(this.btAbort_Click);
            // 
            // cbBlack
            // 
            this.cbBlack.Location = new System.Drawing.Point(8, 184);
            this.cbBlack.Size = new System.Drawing.Size(104, 20);
            this.cbBlack.Text = "Black to move";
            // 
            // btOK
            // 
            this.btOK.Location = new System.Drawing.Point(8, 208);
            this.btOK.Text = "OK";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // nudMoveNumber
            // 
            this.nudMoveNumber.Location = new System.Drawing.Point(176, 184);
            this.nudMoveNumber.Maximum = new System.Decimal(new int[] {
                                                                          300,
                                                                          0,
                                                                          0,
                                                                          0});
            this.nudMoveNumber.Minimum = new System.Decimal(new int[] {
                                                                          1,
                                                                          0,
                                                                          0,
                                                                          0});
            this.nudMoveNumber.Size = new System.Drawing.Size(56, 20);
            this.nudMoveNumber.Value = new System.Decimal(new int[] {
                                                                        1,
                                                                        0,
                                                                        0,
                                                                        0});
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(120, 186);
            this.label1.Size = new System.Drawing.Size(48, 16);
            this.label1.Text = "MoveNr:";
            // 
            // BoardSetupForm
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(250, 375);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nudMoveNumber);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.cbBlack);
            this.Controls.Add(this.btAbort);
            this.Controls.Add(this.btEmpty);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "BoardSetupForm";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BoardSetupForm_MouseDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.BoardSetupForm_Closing);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BoardSetupForm_Paint);
        }
        #endregion


        private void btAbort_Click(object sender, System.EventArgs e) {
            this.DialogResult = DialogResult.Abort;
            Close();
        }


        /// <summary>
        /// Palette cells are sSize squares on a (sSize + space) pitch. Column 1, row 2 sits at (186
        /// + 27, 10 + 54) = (213, 64). Pieces are drawn from the white-field bitmap with the white
        /// field colour keyed out.
        /// </summary>
        private void BoardSetupForm_Paint(object sender, PaintEventArgs e) {
            bp.paintBoard(e.Graphics, engine);
            brivalio.ui.skin.ISkin skin = BrivalioApp.Skin;
            ImageAttributes iattr = new ImageAttributes();
            iattr.SetColorKey(skin.getColor(ColorEnum.WHITE), skin.getColor(ColorEnum.WHITE));
            ColorEnum thCol = ColorEnum.WHITE;
            for (int col = 0; col < 2; col++) {
                for (int i = 0; i < pieceOrder.Length; i++) {
                    PieceEnum piece = PieceHelper.getColoredPiece(thCol, pieceOrder[i]);
                    Bitmap bit = skin.getPiece(piece, ColorEnum.WHITE, sSize);
                    Rectangle rect = new Rectangle(ox + col * (sSize + space), oy + i * (sSize + space), sSize, sSize);
                    e.Graphics.DrawImage(bit, rect, 0, 0, bit.Width, bit.Height, GraphicsUnit.Pixel, iattr);
                    if (PieceHelper.getColoredPiece(thCol, piece) == actPiece) {
                        e.Graphics.DrawRectangle(pen, rect);
                    }
                }
                thCol = ColorEnum.BLACK;
            }
            iattr.Dispose();
        }

        /// <summary>
        /// The base is not called. Only the area outside the board is filled, because Paint covers
        /// every board square.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent) {
            bp.paintBackGround(pevent.Graphics, this.BackColor, this.ClientSize);
        }


        private void BoardSetupForm_Closing(object sender, CancelEventArgs e) {
        }


        /// <summary>
        /// Rebuilding from the engine's own FEN rejects invalid positions. On ChessException a
        /// message appears and the dialog stays open.
        /// </summary>
        private void btOK_Click(object sender, System.EventArgs e) {
            engine.SideToMove = cbBlack.Checked ? ColorEnum.BLACK : ColorEnum.WHITE;
            string s = engine.getFenString();
            try {
                engine.init(s);
            }
            catch (ChessException) {
                MessageBox.Show("Invalid position");
                return;
            }
            this.DialogResult = DialogResult.OK;
            Close();
        }


        /// <summary>
        /// A board hit toggles the square. Otherwise the click is tested against the palette grid.
        /// Example: e.X=220, e.Y=70 gives col (220-186)/27 = 1 (black) and row (70-10)/27 = 2,
        /// pieceOrder[2], a rook.
        /// </summary>
        private void BoardSetupForm_MouseDown(object sender, MouseEventArgs e) {
            Focus();
            Point p = new Point();
            if(bp.fillField(e.X, e.Y, ref p)) {
                if (engine.getPieceAt(p.X, p.Y) != PieceEnum.UNKNOWN) {
                    engine.setPieceAt(p.X, p.Y, PieceEnum.UNKNOWN);
                }
                else {
                    engine.setPieceAt(p.X, p.Y, actPiece);
                }
                Invalidate();
            }
            else {
                int col = (e.X - ox) / (sSize + space);
                if (col < 0 || col > 1) return;
                ColorEnum colr = col == 0 ? ColorEnum.WHITE : ColorEnum.BLACK;
                int row = (e.Y - oy) / (sSize + space);
                if (row < 0 || row >= pieceOrder.Length) return;
                actPiece = PieceHelper.getColoredPiece(colr, pieceOrder[row]);
                Invalidate();
            }
        }


        /// <summary>
        /// Only the engine is reset. The side-to-move box and the move number keep their values.
        /// </summary>
        private void btEmpty_Click(object sender, EventArgs e) {
            engine.init("");
            Invalidate();
        }
    }
}
