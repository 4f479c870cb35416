/*
 * Defines a skin. It supplies a piece bitmap for a given field color at a requested size, and it
 * holds one color per field color that can be read and replaced.
 */
using brivalio.engine;
using System.Drawing;

namespace brivalio.ui
{
	public interface ISkin
	{
		Bitmap getPiece(brivalio.engine.PieceEnum piece, brivalio.engine.ColorEnum fieldColor, int preferredSize);
		void setColor(ColorEnum fieldColor, Color val);
		Color getColor(ColorEnum fieldColor);
	}
}
