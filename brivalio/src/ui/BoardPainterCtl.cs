using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;

using melsatix;
using brivalio.ui.skin;

namespace brivalio.ui
{
	/// <summary>
	/// Summary description for BoardPainterCtl.
	/// </summary>
	public class BoardPainterCtl : System.Windows.Forms.Control
	{
		private brivalio.ui.skin.ISkin skin	{	get { return(BrivalioApp.Skin); }	}

		private int fieldSize;

		private int offsX;
		private int offsY;

		private bool fInvertBoard;

		private Color lastBackColor;
		private Brush lastBackBrush;

		private bool fInAnimate;
		private Point animPiecePosOnBoard;
		private Point startCurPos;
		private Point lastCurPos;

		private brivalio.engine.PieceEnum animPiece;

		private ImageAttributes ia;

		public brivalio.engine.Engine Engine;

		public Point markedField;

		#region flip-Board-Wert
		public void invert()	{ 	fInvertBoard=!fInvertBoard;		}
		#endregion


		/// <summary>
		/// Maps a board row and column to the pixel top-left of its square. Unflipped, row 0 is at
		/// the bottom and column 0 at the left. E.g. fieldSize 40 with zero offsets: row 0, col 0
		/// gives x=0, y=280.
		/// </summary>
		private void fillCoord(int row,int col, out int x, out int y)
		{
			int n_row= !fInvertBoard ? 7-row : row;
			int n_col= fInvertBoard  ? 7-col : col;

			x=offsX+fieldSize*n_col;
			y=offsY+fieldSize*n_row;
		}

		/// <summary>
		/// male einen einzelnen Schachnfeld
		/// </summary>
		private void  drawField(Graphics gr,int col, int row, brivalio.engine.Engine engine, bool fSkipAnimPiece)
		{
			brivalio.engine.PieceEnum ep=engine.getPieceAt(col,row);				//liefert Figur auf einem Schlachfeld
			// While animating, this square is drawn empty so the moving piece does not also show
			// at its start.
			if(fSkipAnimPiece && col==animPiecePosOnBoard.X && row==animPiecePosOnBoard.Y)
				ep=brivalio.engine.PieceEnum.Blank;
			// An even row+col is a dark square, so (0,0) is dark.
			brivalio.engine.ColorEnum fc=(row+col)%2==0 ? brivalio.engine.ColorEnum.Black : brivalio.engine.ColorEnum.White;

			int x,y;
			fillCoord(row,col,out x, out y);							
			Bitmap bmp=skin.getPiece(ep,fc,fieldSize);
	
			//male Feld und Figur
			Rectangle rect=new Rectangle(x,y,fieldSize,fieldSize);
			gr.DrawImage(bmp,rect,new Rectangle(0,0,bmp.Width,bmp.Height),GraphicsUnit.Pixel);

			if(markedField.X==col && markedField.Y==row)
			{
				Color co=this.skin.getColor(brivalio.engine.ColorEnum.White);
				// XOR flips the RGB bits and keeps alpha, e.g. 0xffff9933 becomes 0xff0066cc.
				co=Color.FromArgb(co.ToArgb() ^ 0xffffff);		//Farbe invertieren
				int lw=fieldSize/10;
				if(lw<2)
					lw=2;
				Pen pen=new Pen(co);
				// Two nested 1-pixel frames are drawn. Using fieldSize-1 keeps the outer one
				// inside the square.
				int sz=fieldSize-1;
				rect=new Rectangle(x,y,sz,sz);
				gr.DrawRectangle(pen,rect);

				sz-=2;
				rect=new Rectangle(x+1,y+1,sz,sz);
				gr.DrawRectangle(pen,rect);

				pen.Dispose();
			}
		}



		/// <summary>
		/// Male gesamtes Schachbrett
		/// </summary>
		public void paintBoard(Graphics gr,brivalio.engine.Engine engine)
		{
			for(int col=0 ; col<8; col++)
			{
				for(int row=0; row<8; row++)
					drawField(gr,col,row,engine,fInAnimate);
			}
		}



		/// <summary>
		/// füllt den Zeiger mit der Koordinate des Schachbetts, falls px und py sich auf einem Feld befinden. 
		/// </summary>
		/// <returns>true, falls px,py ein feld ist</returns>
		public bool fillField(int x,int y,ref Point p)
		{
			// This is the inverse of fillCoord. p is set even when the point lies off the board.
			x-=offsX;
			y-=offsY;

			// Points left of or above the board give -1, not the edge square.
			x= x<0 ? -1 : x/fieldSize;
			y= y<0 ? -1 : y/fieldSize;

			int row= !fInvertBoard ? 7-y : y;
			int col= fInvertBoard  ? 7-x : x;

			p.X=col;
			p.Y=row;

			if(col<0 || col>7)
				return(false);

			if(row<0 || row>7)
				return(false);

			return(true);
		}

		private void drawEmptyField(Graphics gr,int x, int y)
		{
			brivalio.engine.ColorEnum fc=(x+y)%2==0 ? brivalio.engine.ColorEnum.Black : brivalio.engine.ColorEnum.White;
	
			int dx,dy;
			fillCoord(y,x,out dx,out dy);
			Bitmap bmp=skin.getPiece(brivalio.engine.PieceEnum.Blank,fc,fieldSize);
			Rectangle rect=new Rectangle(dx,dy,fieldSize,fieldSize);
			gr.DrawImage(bmp,rect,new Rectangle(0,0,bmp.Width,bmp.Height),GraphicsUnit.Pixel);
		}


		public void stopAnimate()
		{
			fInAnimate=false;
		}

		public void paintBackGround(Graphics gr, Color col, Size sz)
		{
			//merke Farbe und Brush für spätere Operationen
			if(col!=lastBackColor)
			{
				lastBackColor=col;
				lastBackBrush.Dispose();
				lastBackBrush=new SolidBrush(col);
			}
		
			// Only the strips right of and below the 8x8 board are filled, because the squares
			// cover the rest. The bottom strip spans the full width, so it also covers the corner.
			int r=fieldSize*8;
			//rechte Seite
			int w=sz.Width-r;
			if(w>0)
			{
				Rectangle rect=new Rectangle(r,0,w,r);
				gr.FillRectangle(lastBackBrush,rect);
			}

			//untere Seite
			int h=sz.Height-r;
			if(h>0)
			{
				Rectangle rect=new Rectangle(0,r,sz.Width,h);
				gr.FillRectangle(lastBackBrush,rect);
			}
		}

		/// <summary>
		/// setzt oder liefert die FeldSize,
		/// und setzt die größe des Controls 
		/// auf 8*fieldSize
		///</summary>
		public int FieldSize
		{
			get
			{
				return(fieldSize);
			}

			set
			{
				fieldSize=value;
				// The size covers exactly the 64 squares; offsX and offsY are not added.
				Size=new Size(8*fieldSize,8*fieldSize);
			}
		}

		private void BoardPainterCtl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			paintBoard(e.Graphics,Engine);
			// Drawn after the squares so it lies on top of the board.
			if(melsatix.ui.UIApp.LicInfo.IsEnough)
				melsatix.lic.LicenseInfo.drawRegReminder(e.Graphics,new Rectangle(0,0,Right,Bottom),Color.BlueViolet);
		}

		/// <summary>
		/// wir zeichnen das Feld komplett als Hintergrundbild,
		/// also löschen das Feld nicht als Hintergrund im OnPaintBackground
		/// </summary>
		/// <param name="pevent"></param>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}


	}
}
