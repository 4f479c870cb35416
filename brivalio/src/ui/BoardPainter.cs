/*
 * Draws an 8×8 board from an Engine using the current skin's square bitmaps and maps mouse pixels
 * back to squares. fillCoord and fillField are inverse mappings, and both honour fInvertBoard.
 * Dragging a piece follows the order startAnimate, then animateTo for each cursor move, then
 * stopAnimate. While the flag is set, paintBoard draws the source square empty. paintBackGround
 * fills the client area outside the board with a cached brush, and animateTo reuses that brush to
 * erase.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using brivalio.engine;

namespace brivalio.ui {
    public class BoardPainter {

        /// <summary>
        /// Cached pair. The brush is recreated only when paintBackGround sees a different colour,
        /// and animateTo erases with whichever brush is current.
        /// </summary>
        private Color lastBackColor;
        private Brush lastBackBrush;

        private brivalio.ui.skin.ISkin skin { get { return BrivalioApp.Skin; } }

        private int fieldSize = 30;
        /// <summary>
        /// Nothing in this class changes these, yet both pixel mappings and Bottom/Right add them.
        /// </summary>
        private int offsX = 0;
        private int offsY = 0;

        /// <summary>
        /// Reused for every drag step; its colour key is set again on each animateTo.
        /// </summary>
        private ImageAttributes ia = new ImageAttributes();

        // Invert the board to look from black side
        private bool fInvertBoard = false;


        /// <summary>
        /// Drag state, valid only while fInAnimate is true. animPiecePosOnBoard holds X = column
        /// and Y = row.
        /// </summary>
        private bool fInAnimate;
        private Point animPiecePosOnBoard;
        private Point startCurPos;
        private Point lastCurPos;
        private PieceEnum animPiece;

        public BoardPainter() {
            lastBackColor = Color.White;
            lastBackBrush = new SolidBrush(lastBackColor);
        }


        public void invert() {
            fInvertBoard = !fInvertBoard;
        }


        /// <summary>
        /// Row 0 is drawn at the bottom unless the board is inverted. With fieldSize 30 and no
        /// inversion, row 0, col 0 gives x=0, y=210. When inverted, the same square gives x=210,
        /// y=0.
        /// </summary>
        private void fillCoord(int row, int col, out int x, out int y) {
            int rb = !fInvertBoard ? 7 - row : row;
            int cb = fInvertBoard ? 7 - col : col;
            x = offsX + fieldSize * cb;
            y = offsY + fieldSize * rb;
        }


        /// <summary>
        /// Takes (col, row) but calls fillCoord with (row, col). The square is BLACK when row+col
        /// is even, so col 0, row 0 is BLACK.
        /// </summary>
        private void drawField(Graphics gr, int col, int row, Engine engine, bool fSkipAnimPiece) {
            PieceEnum piece = engine.getPieceAt(col, row);
            if (fSkipAnimPiece && col == animPiecePosOnBoard.X && row == animPiecePosOnBoard.Y) {
                piece = PieceEnum.UNKNOWN;
            }
            ColorEnum fc = ((row + col) % 2 == 0) ? ColorEnum.BLACK : ColorEnum.WHITE;

            int xs, ys;
            fillCoord(row, col, out xs, out ys);
            Bitmap bit = skin.getPiece(piece, fc, fieldSize);
            gr.DrawImage(bit, new Rectangle(xs, ys, fieldSize, fieldSize),
                new Rectangle(0, 0, bit.Width, bit.Height), GraphicsUnit.Pixel);
        }


        public void paintBoard(Graphics gr, Engine engine) {
            for (int col = 0; col < 8; ++col) {
                for (int row = 0; row < 8; ++row) {
                    drawField(gr, col, row, engine, fInAnimate);
                }
            }
        }


        /// <summary>
        /// Example with fieldSize 30, not inverted, x=95, y=40: x becomes 3 and y becomes 1, so
        /// yb=6, xb=3 and the method returns true. At x=250 the column is 8 and the method returns
        /// false. p is written even when false is returned.
        /// </summary>
        public bool fillField(int x, int y, ref Point p) {
            x -= offsX;
            y -= offsY;
            // Points left of or above the board give -1, not the edge square.
            x = x < 0 ? -1 : x / fieldSize;
            y = y < 0 ? -1 : y / fieldSize;
            int yb = !fInvertBoard ? 7 - y : y;
            int xb = fInvertBoard ? 7 - x : x;
            p.X = xb;
            p.Y = yb;
            if (xb < 0 || xb > 7) {
                return false;
            }
            if (yb < 0 || yb > 7) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Draws the bare square at column x, row y, with the same colour rule as drawField.
        /// </summary>
        private void drawEmptyField(Graphics gr, int x, int y) {
            ColorEnum fc = ((x + y) % 2 == 0) ? ColorEnum.BLACK : ColorEnum.WHITE;
            int xs, ys;
            fillCoord(y, x, out xs, out ys);
            Bitmap bit = skin.getPiece(PieceEnum.UNKNOWN, fc, fieldSize);
            gr.DrawImage(bit, new Rectangle(xs, ys, fieldSize, fieldSize),
                new Rectangle(0, 0, bit.Width, bit.Height), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Starts dragging piece from its square: the square is drawn empty and the piece
        /// follows the cursor, keeping the offset at which it was taken.
        /// </summary>
        public void startAnimate(Graphics gr, Point cursor, Point field, PieceEnum piece) {
            // UNKNOWN marks an empty square, so clicking one starts no drag and fInAnimate stays
            // false.
            if (piece == PieceEnum.UNKNOWN) {
                return;
            }
            fInAnimate = true;
            animPiecePosOnBoard = field;
            animPiece = piece;
            startCurPos = cursor;
            lastCurPos = cursor;
            drawEmptyField(gr, field.X, field.Y);
        }


        /// <summary>
        /// The square's rectangle moved by the cursor's offset since the drag began. Example:
        /// square at (90,180), start cursor (100,190), cursor (130,170) gives a rectangle at
        /// (120,160).
        /// </summary>
        private Rectangle animRect(Point cursor) {
            int xs, ys;
            fillCoord(animPiecePosOnBoard.Y, animPiecePosOnBoard.X, out xs, out ys);
            return new Rectangle(xs + cursor.X - startCurPos.X, ys + cursor.Y - startCurPos.Y, fieldSize, fieldSize);
        }


        /// <summary>
        /// Redraws what the dragged piece covered, then the piece at the cursor.
        /// </summary>
        public void animateTo(Graphics gr, Point cursor, Engine engine) {
            if (!fInAnimate) {
                return;
            }
            // The old rectangle is filled with the background first, which covers any part off the
            // board. Then every square it touched is redrawn with the dragged piece left out.
            Rectangle old = animRect(lastCurPos);
            gr.FillRectangle(lastBackBrush, old);
            for (int col = 0; col < 8; ++col) {
                for (int row = 0; row < 8; ++row) {
                    int xs, ys;
                    fillCoord(row, col, out xs, out ys);
                    if (old.IntersectsWith(new Rectangle(xs, ys, fieldSize, fieldSize))) {
                        drawField(gr, col, row, engine, true);
                    }
                }
            }
            // Updated before drawing, so the next call erases exactly the rectangle drawn here.
            lastCurPos = cursor;
            // The piece comes on a white square whose colour is keyed out.
            Color bg = skin.getColor(ColorEnum.WHITE);
            ia.SetColorKey(bg, bg);
            Bitmap bit = skin.getPiece(animPiece, ColorEnum.WHITE, fieldSize);
            gr.DrawImage(bit, animRect(cursor), 0, 0, bit.Width, bit.Height, GraphicsUnit.Pixel, ia);
        }

        /// <summary>
        /// Only clears the flag and draws nothing. The source square shows its piece again only
        /// after the next paintBoard.
        /// </summary>
        public void stopAnimate() {
            fInAnimate = false;
        }


        public void paintBackGround(Graphics gr, Color col, Size sz) {
            if (col != lastBackColor) {
                lastBackColor = col;
                lastBackBrush.Dispose();
                lastBackBrush = new SolidBrush(col);
            }
            // Fills a right strip as tall as the board and a bottom strip across the full width.
            // With a 250×375 client and fieldSize 22: board 176, right strip 74×176 at x=176,
            // bottom strip 250×199 at y=176.
            int boardSize = fieldSize * 8;
            int mr = sz.Width - boardSize;
            if (mr > 0) {
                Rectangle r = new Rectangle(boardSize, 0, mr, boardSize);
                gr.FillRectangle(lastBackBrush, r);
            }
            int mb = sz.Height - boardSize;
            if (mb > 0) {
                Rectangle r = new Rectangle(0, boardSize, sz.Width, mb);
                gr.FillRectangle(lastBackBrush, r);
            }
        }

        /// <summary>
        /// The setter does not repaint, but every later mapping and draw uses the new size.
        /// </summary>
        public int FieldSize {
            get {
                return fieldSize;
            }
            set {
                fieldSize = value;
            }
        }

        /// <summary>
        /// Pixel edges just past the board, used for laying out around it.
        /// </summary>
        public int Bottom {
            get { return fieldSize * 8 + offsY; }
        }

        public int Right {
            get { return fieldSize * 8 + offsX; }
        }
    }
}
