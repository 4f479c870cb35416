using System;
using brivalio.engine;
using System.Drawing;

namespace brivalio.ui.skin
{
	/// <summary>
	/// Renders chess pieces and board colors for a board skin.
	/// </summary>
	public interface ISkin : IDisposable
	{
		/// <summary>
		/// Returns a piece image for the given colour, at about preferredSize pixels; callers scale
		/// it to fit.
		/// </summary>
		Bitmap getPiece (PieceEnum piece, ColorEnum fieldColor, int preferredSize);

		void setParam (SkinParameter sp);

		Color getColor (ColorEnum fieldColor);
	}
}
