/*
 * Keeps a reusable off-screen bitmap and its Graphics. init records the target Graphics, resets
 * the clip to empty, and replaces the bitmap only when the parent outgrows it, disposing the old
 * Graphics and bitmap first.
 */
using System.Drawing;
using System.Windows.Forms;

namespace melsatix.drawing {
	/// <summary>
	/// OffscreenGraphics
	/// </summary>
	public class OffscreenGraphics {
		Bitmap		bm;
		Rect		clip;
		Graphics	extGraphics;
		Graphics	offGraphics;
		
		public void init(Control parent, Graphics gr) {
			clip.IsEmpty	= true;
			extGraphics		= gr;
			if (bm==null || bm.Width < parent.Width || bm.Height < parent.Height) {
				if (offGraphics != null)
					offGraphics.Dispose();
				if (bm != null)
					bm.Dispose();
				bm   = new Bitmap(parent.Width, parent.Height);
				offGraphics   = Graphics.FromImage(bm);
			}
		}//init
		public void finish() {
			if (clip.IsEmpty)
				return;
			if (clip.intersectsWith(extGraphics.ClipBounds)) {
			}
		}//finish
	}//OffscreenGraphics
}
