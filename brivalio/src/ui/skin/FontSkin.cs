/*
 * Draws each piece as a glyph from a private font, the letters 'a' to 'f', over a solid field tile
 * of the size the board asks for, and caches the results in the same 4 by 7 layout as the bitmap
 * skin. The cache is rebuilt lazily: getPiece calls reinit whenever the requested size differs
 * from the last one, and setParam stores new parameters and resets the size to -1 to force that
 * rebuild. setParam must be called before the first getPiece, because reinit reads every color
 * from the stored parameters.
 */
using System;
using System.Drawing;

using melsatix.drawing;

namespace brivalio.ui.skin
{
	/// <summary>
	/// Summary description for FontSkin.
	/// </summary>
	class FontSkin : BaseSkin
	{
		private Color[] backColors=new Color[2];
		private System.Drawing.Font font;
		private Brush[] pieceBrushes=new Brush[2];
		Bitmap[] fieldBackGrounds=new Bitmap[2];

		private int lastPrefSize=-1;

		private SkinParameter sp;

		Bitmap[,] fcBitmaps=new Bitmap[4,7];

		private void initBitmap(brivalio.engine.ColorEnum fc)
		{
			int i=((int)fc+1)/2;
			int wi=lastPrefSize;
			int hi=lastPrefSize;

			Rectangle r1=new Rectangle(0,0,wi,hi);

			Graphics gr=null;
			for(int n=0;n<2;n++)			//0:schwarz, 1: weiß
			{
				// Row n 1 holds the white pieces and draws with pieceBrushes[0], the white piece
				// color; row 0 uses the black brush.
				int fonti= n==1 ? 0 : 1;
				Brush brush=pieceBrushes[fonti];

				for(int j=0;j<6;j++)
				{
					Bitmap bmp1=new Bitmap(wi,hi);
					gr=Graphics.FromImage(bmp1);

					//Hintergrund  zeichnen
					gr.DrawImage(fieldBackGrounds[i],r1,new Rectangle(0,0,fieldBackGrounds[i].Width,fieldBackGrounds[i].Height),GraphicsUnit.Pixel);

					//Bitmap zeichnen
					char ch=(char)('a'+j);
					melsatix.drawing.GraphicsHelper.drawStringWithoutSpace(gr,new string(ch,1),font,brush,0,0 );
					gr.Dispose();
					if(fcBitmaps[2*i+n,j+1]!=null)
						fcBitmaps[2*i+n,j+1].Dispose();
					fcBitmaps[2*i+n,j+1]=bmp1;
				}

				//Bitmap für Leerfeld
				Bitmap bmp2=new Bitmap(wi,hi);
				gr=Graphics.FromImage(bmp2);

				//Hintergrund  zeichnen
				gr.DrawImage(fieldBackGrounds[i],r1,new Rectangle(0,0,fieldBackGrounds[i].Width,fieldBackGrounds[i].Height),GraphicsUnit.Pixel);

				gr.Dispose();
				if(fcBitmaps[2*i+n,0]!=null)
					fcBitmaps[2*i+n,0].Dispose();
				fcBitmaps[2*i+n,0]=bmp2;
			}
		}

		private void reinit(int size)
		{
			lastPrefSize=size;
			// Field colors are reloaded from the parameters here, so values passed to
			// setFieldColors last only until the next rebuild.
			setFieldColors(Color.FromArgb(sp.WhiteFieldColor),Color.FromArgb(sp.BlackFieldColor));

			if(pieceBrushes[0]!=null)
				pieceBrushes[0].Dispose();
			if(pieceBrushes[1]!=null)
				pieceBrushes[1].Dispose();

			pieceBrushes[0]=new SolidBrush(Color.FromArgb(sp.WhitePieceColor));
			pieceBrushes[1]=new SolidBrush(Color.FromArgb(sp.BlackPieceColor));

			setFieldImage(size,brivalio.engine.ColorEnum.White,backColors[1]);
			setFieldImage(size,brivalio.engine.ColorEnum.Black,backColors[0]);

			float pixInMm=melsatix.drawing.GraphicsHelper.FaktorMmToScreen;

			// Converts the field size in pixels to a font size enlarged by a tenth; for example 40
			// pixels with a factor of 4 gives 40/4*2.54 = 25.4, then 27.94.
			float fp=size/pixInMm*2.54f;
			fp*=1.1f;

			if(font!=null)
				font.Dispose();

			font=melsatix.drawing.PrivateFont.create(brivalio.ui.BrivalioApp.FontName,fp,FontStyle.Regular);

			// The font, brushes and tiles must all exist before initBitmap, which draws with them.
			initBitmap(brivalio.engine.ColorEnum.White);
			initBitmap(brivalio.engine.ColorEnum.Black);
		}

		public override Bitmap getPiece(brivalio.engine.PieceEnum piece, brivalio.engine.ColorEnum fieldColor, int preferredSize)
		{
			if(preferredSize!=lastPrefSize)
				reinit(preferredSize);

			int iColor=((int)piece <0) ? 0 : 1;
			int pieceIdx=System.Math.Abs((int)piece);
			int fcIdx=(int)fieldColor+1;

			return(fcBitmaps[fcIdx+iColor,pieceIdx]);
		}

		public void setFieldColors(Color whiteField, Color blackField)
		{
			backColors[0]=blackField;
			backColors[1]=whiteField;
		}

		private void setFieldImage(int w, brivalio.engine.ColorEnum fieldColor, Color col)
		{
			Bitmap bmp=new Bitmap(w,w);
			int fi=brivalio.engine.ColorAndBoardHelper.color2Index(fieldColor);
			if(fieldBackGrounds[fi]!=null)
				fieldBackGrounds[fi].Dispose();
			fieldBackGrounds[fi]=bmp;

			Graphics gr=Graphics.FromImage(bmp);
			SolidBrush sb=new SolidBrush(col);
			gr.FillRectangle(sb,0,0,w,w);
			sb.Dispose();
			gr.Dispose();
		}

		public override Color getColor(brivalio.engine.ColorEnum fieldColor)
		{
			return backColors[((int)fieldColor+1)/2];
		}

		public override void setParam(SkinParameter sp)
		{
			lastPrefSize=-1;
			this.sp=sp;
		}

		protected override void Dispose(bool fDisposing)
		{
			if(font!=null)
				font.Dispose();
			font=null;

			if(pieceBrushes[0]!=null)
				pieceBrushes[0].Dispose();

			if(pieceBrushes[1]!=null)
				pieceBrushes[1].Dispose();

			pieceBrushes[0]=null;
			pieceBrushes[1]=null;

			// Every cache slot is disposed and set to null, so a repeated call finds only nulls.
			for(int i=0;i<4;i++)
			{
				for(int j=0;j<7;j++)
				{
					if(fcBitmaps[i,j]!=null)
						fcBitmaps[i,j].Dispose();
					fcBitmaps[i,j]=null;
				}
			}
		}

	}
}
