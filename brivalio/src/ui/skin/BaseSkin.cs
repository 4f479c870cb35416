/*
 * Abstract base for skins that supply field-and-piece bitmaps and field colors; both Dispose() and
 * the finalizer call the overridable Dispose(bool), where subclasses release their images.
 */
using System;

using brivalio.engine;
using System.Drawing;
using System.Drawing.Imaging;

namespace brivalio.ui.skin
{
	/// <summary>
	/// Summary description for BaseSkin.
	/// </summary>
	abstract class BaseSkin : ISkin, IDisposable
	{
		#region abstract- und virtual-Methoden für Engineering
		public abstract Bitmap getPiece(PieceEnum piece, ColorEnum fieldColor, int preferredSize);

		public abstract void setParam(SkinParameter sp);

		public abstract System.Drawing.Color getColor(brivalio.engine.ColorEnum fieldColor);
		#endregion


		protected virtual void Dispose(bool fDisposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			// After an explicit dispose the finalizer is suppressed, so Dispose(bool) is not run
			// again from it.
			GC.SuppressFinalize(this);
		}

		~BaseSkin()
		{
			Dispose(false);
		}

		protected BaseSkin()
		{
		}
	}
}
