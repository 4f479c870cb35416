/*
 * Static drawing helpers. Gradient bitmaps (ball, ellipse, bevelled rectangle) are built by
 * painting shapes from the outside in, with colors interpolated between two endpoints. Other
 * helpers draw color-keyed images, place measured strings, and call through CeAPI for pixels per
 * millimetre and focus rectangles. Rect is a double-precision rectangle with an emptiness flag,
 * used for overlap tests.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace melsatix.drawing {

	public class GraphicsHelper {
		public static Image createBallImage(int sz, Color c0, Color c1) {
			return createBallImage(new Size(sz, sz), c0, c1);
		}//createBallImage
		
		public static Image createBallImage(int sz, Color c0, Color c1, Color backCol) {
			return createBallImage(new Size(sz, sz), c0, c1, backCol);
		}//createBallImage

		// returns average of a and b, with relative value tp/100
		private static int lin (int a, int b, int tp ) {
			// Computes a + (b-a)*tp/100 as one integer division: a=0, b=255, tp=50 gives 12750/100
			// = 127. tp 0 yields a and tp 100 yields b.
			int d  = (b-a)*tp;
			int mx = 100*a + d;
			return mx/100;
		}

		
		public static Image createBallImage(Size sz, Color c0, Color c1) {
			return createBallImage(sz, c0, c1, Color.White);
		}//createBallImage

		public static Image createBallImage(Size sz, Color c0, Color c1, Color backCol) {
			Bitmap bm=new Bitmap(sz.Width, sz.Height);
			Graphics gr = Graphics.FromImage(bm);
			Brush br = new SolidBrush(backCol);
			gr.FillRectangle(br, 0, 0, sz.Width, sz.Height);
			br.Dispose();
			int r = Math.Max(sz.Width, sz.Height);
			// Ellipses shrink from tp 100 (full size in c1) toward the centre in steps of 2, each
			// painted over the last. For 40x40, i=20 gives tp 50: an ellipse at (10,10), 20x20, in
			// the midpoint color.
			for (int i=r; i >= 0; i-=2) {
				int tp = i*100/r;
				int g = lin(c0.G, c1.G, tp);
				int red = lin(c0.R, c1.R, tp);
				int b = lin(c0.B, c1.B, tp);
				Color c = Color.FromArgb(red, g, b);
				br = new SolidBrush(c);
				gr.FillEllipse(br, sz.Width*(100-tp)/200, sz.Height*(100-tp)/200, sz.Width*tp/100, sz.Height*tp/100);
				br.Dispose();
			}//for i
			gr.Dispose();
			return bm;
		}//createBallImage
		
		/// <summary>
		/// Same blend as lin: perc 0 returns c0 and perc 100 returns c1.
		/// </summary>
		private static Color scaleColor(Color c0, Color c1, int perc) {
			int r = c0.R + (c1.R-c0.R)*perc /100;
			int g = c0.G + (c1.G-c0.G)*perc /100;
			int b = c0.B + (c1.B-c0.B)*perc /100;
			return Color.FromArgb(r,g,b);
		}
		public static Image createShadedRect(Size sz, Color c0, int border) {
			Bitmap bm=new Bitmap(sz.Width, sz.Height);
			Graphics gr = Graphics.FromImage(bm);
			Brush br = new SolidBrush(c0);
			gr.FillRectangle(br, 0, 0, sz.Width, sz.Height);
			br.Dispose();
			// Ring i lies i pixels in. Ring 0 is pure white top-left and pure black bottom-right,
			// and later rings blend toward c0; with border 4, ring 2 is halfway. Border 0 skips
			// the loop.
			for (int i=0; i < border; ++i) {
				int x0  = i;
				int y0  = i;
				int x10 = sz.Width   - i -1;
				int y10 = sz.Height  - i -1;
				
				Color cb = scaleColor(Color.White, c0, i*100/border);
				Pen p  = new Pen(cb);
				gr.DrawLine(p, x0,y0, x10,y0);		// top
				gr.DrawLine(p, x0,y0, x0,y10);		// left
				p.Dispose();
				cb = scaleColor(Color.Black, c0, i*100/border);
				p  = new Pen(cb);
				gr.DrawLine(p, x0,y10, x10,y10);	// bottom			
				gr.DrawLine(p, x10,y0, x10,y10);	// right
				p.Dispose();
			}//for i
			gr.Dispose();
			return bm;
		}//createShadedRect
		
		public static Image createEllipse(Size sz, Color c0, Color c1) {
			Bitmap bm=new Bitmap(sz.Width, sz.Height);
			Graphics gr = Graphics.FromImage(bm);
			gr.FillRectangle(Brushes.White, 0, 0, sz.Width, sz.Height);
			int mSz = Math.Max(sz.Width, sz.Height);
			const double layersPlain= 0.50;
			for (int i=mSz; i >= 0; i--) {
				// The inner half of the radius maps to tp 0 (plain c0) and the outer half ramps to
				// c1. With mSz 100, i=75 gives (0.75-0.5)/0.5 = 0.5, so tp 50.
				double frac = (double)i / mSz;
				if (frac <= layersPlain)
					frac = 0.0;
				else
					frac  = (frac-layersPlain)/(1.0-layersPlain);
				int tp = (int)(frac*100.0);
				int g = lin(c0.G, c1.G, tp);
				int r = lin(c0.R, c1.R, tp);
				int b = lin(c0.B, c1.B, tp);
				Color c = Color.FromArgb(r, g, b);
				int w = sz.Width*i/mSz;
				int h = sz.Height*i/mSz;
				Brush br = new SolidBrush(c);
				gr.FillEllipse(br, (sz.Width-w)/2, (sz.Height-h)/2, w,h );
				br.Dispose();
				// Once tp hits 0, the current ellipse already fills the plain centre with c0, so
				// smaller layers would repaint the same color.
				if (tp == 0) {
					break;
				}	
			}//for i
			gr.Dispose();
			return bm;
		}//createEllipse

		public static void	drawImageTransparent (Graphics gr, Image img, Color tc, int x, int y) {
			ImageAttributes attr = new ImageAttributes();
			// Pixels exactly equal to tc are skipped; this overload draws at the image's own size,
			// and the next one stretches to dstRect.
			attr.SetColorKey(tc, tc);
			Rectangle rc = new Rectangle(x,y,img.Width, img.Height);
			gr.DrawImage(img, rc, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attr);
		}
		public static void	drawImageTransparent (Graphics gr, Image img, Color tc, Rectangle dstRect) {
			ImageAttributes attr = new ImageAttributes();
			attr.SetColorKey(tc, tc);
			gr.DrawImage(img, dstRect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attr);
		}

		public static void	drawStringCentered(
			Graphics gr,  string str, Rectangle r,  Font font, Brush br) {
			SizeF sz = gr.MeasureString(str, font);
			// Text wider or taller than r gives negative offsets, overhanging both sides equally.
			float x = r.X + (r.Width-sz.Width)/2.0f;
			float y = r.Y + (r.Height-sz.Height)/2.0f;

			gr.DrawString(str, font, br, x,y);
		}

		public static void drawStringRightAdjusted(
			Graphics gr,  string str, 
			float xRight, float yTop, // Position: upper right corner of text
			Font font, Brush br) {
			SizeF sz = gr.MeasureString(str, font);
			xRight -= sz.Width;
			gr.DrawString(str, font, br, xRight, yTop);
		}


		public static void	drawStringWithoutSpace(
			Graphics gr,  string str, 
			Font mFont, Brush br,
			float x, float y) {
			gr.DrawString(str, mFont, br, x,y);
			
		}
		public static void prepareGraphics(Graphics gr, int ofsY) {
		}

		public static void drawFocusRect(Rectangle r, Control f) {
			r = f.RectangleToScreen(r);
			IntPtr	hwnd	= IntPtr.Zero;
			// The rectangle was converted to screen coordinates because the DC is requested for a
			// zero window handle.
			IntPtr  hDC		= melsatix.ce.CeAPI.GetDC(hwnd);
			bool	bStatus	= melsatix.ce.CeAPI.DrawFocusRect(hDC, r);
			int		i		= melsatix.ce.CeAPI.ReleaseDC(hwnd, hDC);
		}//drawFocusRect
		
		/// <summary>
		/// given two points p0 and p1, returns the encompassing rectangle (unsorted)
		/// </summary>
		public static Rectangle createRectangleFromTwoPoints(Point p0, Point p1) {
			// The order of the points does not matter: (10,5) and (2,8) give x 2, y 5, width 8,
			// height 3.
			int dx = Math.Abs(p0.X-p1.X);	// width
			int dy = Math.Abs(p0.Y-p1.Y);	// height
			int lx = Math.Min(p0.X, p1.X);
			int ly = Math.Min(p0.Y, p1.Y);
			return new Rectangle(lx, ly, dx, dy);
		}//createRectangleFromTwoPoints
		
		public static float FaktorMmToScreen {
			get {
				IntPtr	hwnd	= IntPtr.Zero;
				IntPtr  hDC		= melsatix.ce.CeAPI.GetDC(hwnd);
				// LOGPIXELSX is pixels per inch; dividing by 25.4 gives pixels per millimetre, so
				// 96 becomes about 3.78. The device is queried on every read.
				float mmFaktor  = melsatix.ce.CeAPI.GetDeviceCaps(hDC, melsatix.ce.CeAPI.LOGPIXELSX);
				melsatix.ce.CeAPI.ReleaseDC(hwnd, hDC);
				mmFaktor		/= 25.4f;
				return mmFaktor;
			}//get
		}//FaktorMmToScreen
	}//GraphicsHelper
	
	struct Rect {
		/// <summary>
		/// Stored inverted so a default-initialized Rect counts as empty.
		/// </summary>
		bool isNotEmpty;
		double minX, minY, maxX, maxY;

		public bool IsEmpty {
			get {
				return !isNotEmpty;
			}
			set {
				isNotEmpty = !value;
			}
		}
		public bool intersectsWith(Rect rt) {
			if (IsEmpty || rt.IsEmpty) return false;
			// Edges that only touch count as intersecting, since the tests use strict
			// greater-than.
			if (minX > rt.maxX) return false;
			if (rt.minX > maxX) return false;
			if (minY > rt.maxY) return false;
			if (rt.minY > maxY) return false;
			return true;
		}//IntersectsWith

		public void init(double minX, double minY, double maxX, double maxY) {
			this.minX = Math.Min(minX, maxX);this.minY = Math.Min(minY, maxY);
			this.maxX = Math.Max(minX, maxX);this.maxY = Math.Max(minY, maxY);
			IsEmpty   = false;
		}
		public static implicit operator Rect (RectangleF rf) {
			Rect rt = new Rect();
			rt.init(rf.Left,rf.Top,rf.Right,rf.Bottom);
			return rt;
		}
	}
}
