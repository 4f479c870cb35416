/*
 * Builds the piece images from two embedded bitmap strips, one of black and one of white pieces
 * with six pieces side by side, and lays each piece over a solid tile of field color. The results
 * sit in a 4 by 7 cache: the row combines field color and piece color, column 0 holds the empty
 * field and columns 1 to 6 the pieces. setParam or setFieldColors must run before getPiece, since
 * they create the field tiles and then reinit loads the strips and fills the cache. getPiece
 * returns the cached images at strip size whatever size is asked, and the board control scales
 * them when drawing.
 */
using System;
using System.IO;
using System.Drawing;

using System.Drawing.Imaging;
using System.Reflection;


namespace brivalio.ui.skin
{
	class DefaultSkin: BaseSkin
	{
		private Bitmap[] baseBitmaps=new Bitmap[2];
		private Color transColor=Color.FromArgb(255,0,0);
		private Color[] backColors=new Color[2];

		private const int imgIdx=2;
		private Bitmap[,] fcBitmaps=new Bitmap[4,7];


		private Bitmap[] fieldBackGrounds=new Bitmap[2];

		private void initBitmap(brivalio.engine.ColorEnum fc)
		{
			// Maps the field color to tile index i and fills cache rows 2*i and 2*i+1; for example
			// a field color value of -1 gives i 0 and rows 0 and 1, and a value of 1 gives i 1 and
			// rows 2 and 3.
			int i=((int)fc+1)/2;

			Bitmap bmp=baseBitmaps[0];
			int wi=bmp.Width/6;
			int hi=bmp.Height;
			Rectangle r1=new Rectangle(0,0,wi,hi);

			Graphics gr=null;
			for(int n=0;n<2;n++)			//0:schwarz, 1: weiß
			{
				bmp=baseBitmaps[n];

				Color transCol=Color.FromArgb(0xFF,0xFF,0xFF);
				ImageAttributes ia=new ImageAttributes();
				// Pure white pixels of the strip are made transparent so the field tile shows
				// around the piece.
				ia.SetColorKey(transCol,transCol);

				for(int j=0;j<6;j++)
				{
					Bitmap bmp1=new Bitmap(wi,hi);
					gr=Graphics.FromImage(bmp1);

					//Hintergrund  zeichnen
					gr.DrawImage(fieldBackGrounds[i],r1,new Rectangle(0,0,fieldBackGrounds[i].Width,fieldBackGrounds[i].Height),GraphicsUnit.Pixel);

					//Bitmap zeichnen
					gr.DrawImage(bmp,r1,j*wi,0 ,wi,hi,GraphicsUnit.Pixel,ia);

					gr.Dispose();
					if(fcBitmaps[2*i+n,j+1]!=null)
						fcBitmaps[2*i+n,j+1].Dispose();
					fcBitmaps[2*i+n,j+1]=bmp1;
				}
				ia.Dispose();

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

		private void reinit()
		{
			//resources für Bilder laden und als bitmaps verfügbar machen
			for(int k=0;k<2;k++)
				if(baseBitmaps[k]!=null)
					baseBitmaps[k].Dispose();
			Stream strm=Assembly.GetExecutingAssembly().GetManifestResourceStream("brivalio.ui.res.black"+imgIdx+".bmp");
			baseBitmaps[0]=new Bitmap(strm);
			strm=Assembly.GetExecutingAssembly().GetManifestResourceStream("brivalio.ui.res.white"+imgIdx+".bmp");
			baseBitmaps[1]=new Bitmap(strm);

			initBitmap(brivalio.engine.ColorEnum.Black);
			initBitmap(brivalio.engine.ColorEnum.White);

			// The colors returned by getColor are read back from the top-left pixel of each field
			// tile.
			backColors[0]=fieldBackGrounds[0].GetPixel(0,0);
			backColors[1]=fieldBackGrounds[1].GetPixel(0,0);
		}

		public void setFieldColors(Color whiteField, Color blackField)
		{

			setFieldImage(brivalio.engine.ColorEnum.White,whiteField);
			setFieldImage(brivalio.engine.ColorEnum.Black,blackField);
			reinit();
		}

		private void setFieldImage(brivalio.engine.ColorEnum fieldColor, Color col)
		{
			// A 32 by 32 tile is enough because it is one solid color and is stretched to the
			// piece size when composited.
			int n=32;
			Bitmap bmp=new Bitmap(n,n);
			int fi=brivalio.engine.ColorAndBoardHelper.color2Index(fieldColor);
			if(fieldBackGrounds[fi]!=null)
				fieldBackGrounds[fi].Dispose();
			fieldBackGrounds[fi]=bmp;

			Graphics gr=Graphics.FromImage(bmp);
			SolidBrush sb=new SolidBrush(col);
			gr.FillRectangle(sb,0,0,n,n);
			sb.Dispose();
			
			gr.Dispose();
		}

		public DefaultSkin()
		{
		}


		public override Bitmap getPiece(brivalio.engine.PieceEnum piece, brivalio.engine.ColorEnum fieldColor,int psz)
		{
			int iColor=((int)piece <0) ? 0 : 1;
			int pieceIdx=System.Math.Abs((int)piece);
			// fcIdx+iColor picks the row: negative piece values select the row built from the
			// black strip, zero and positive values the white one, and the absolute value is the
			// column.
			int fcIdx=(int)fieldColor+1;

			return(fcBitmaps[fcIdx+iColor,pieceIdx]);
		}

		public void setColor(brivalio.engine.ColorEnum fieldColor, System.Drawing.Color val)
		{
			int colorIdx=((int)fieldColor+1)/2;
			backColors[colorIdx]=val;
			setFieldImage(fieldColor,val);
			reinit();
		}

		public override System.Drawing.Color getColor(brivalio.engine.ColorEnum fieldColor)
		{
			return backColors[((int)fieldColor+1)/2];
		}

		public override void setParam(SkinParameter sp)
		{
			setFieldColors(Color.FromArgb(sp.WhiteFieldColor),Color.FromArgb(sp.BlackFieldColor));
		}

		protected override void Dispose(bool fDisposing)
		{
			// A null cache marks a skin already disposed, so a second call returns at once; rows i
			// and i+2 together cover all four cache rows.
			if(fcBitmaps==null)
				return;

			for(int i=0;i<2;i++)
			{
				if(baseBitmaps[i]!=null)
					baseBitmaps[i].Dispose();

				if(fieldBackGrounds[i]!=null)
					fieldBackGrounds[i].Dispose();

				for(int j=0;j<7;j++)
				{
					if(fcBitmaps[i,j]!=null)
						fcBitmaps[i,j].Dispose();
					if(fcBitmaps[i+2,j]!=null)
						fcBitmaps[i+2,j].Dispose();
				}
			}
			fcBitmaps=null;
		}

	}
}
