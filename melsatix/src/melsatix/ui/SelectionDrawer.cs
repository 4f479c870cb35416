/*
 * Lets the user drag a rectangle with the mouse over a control and reports it through
 * RectSelected. Mouse down starts a selection at the press point. Each move draws the last
 * rectangle again and then the new one. Mouse up draws the last rectangle once more and raises the
 * event with the rectangle spanned by the press and release points.
 */
using System.Windows.Forms;
using System.Drawing;
using melsatix.drawing;

namespace melsatix.ui
{
/// <summary>
/// Hilfsklasse zum Ausschneiden von Bildern mittels Maus
/// </summary>
public class SelectionDrawer
{
	Point pStart;
	Point pEnd;
	bool fInSel;
	Control parent;

	public bool IsEnabled=true;
	
	public SelectionDrawer(Control parent)
	{
		this.parent = parent;
		parent.MouseDown +=new MouseEventHandler(this.parent_MouseDown);
		parent.MouseUp +=new MouseEventHandler(this.parent_MouseUp);
		parent.MouseMove +=new MouseEventHandler(this.parent_MouseMove);
	}

	void drawSelRect(Point p0, Point p1)
	{
		Rectangle r = GraphicsHelper.createRectangleFromTwoPoints(p0, p1);
		GraphicsHelper.drawFocusRect(r, parent);
	}

	private void parent_MouseDown(object sender, MouseEventArgs e)
	{
		if (!IsEnabled)
			return;
		fInSel = true;
		pStart.X = e.X;
		pStart.Y = e.Y;
		// pEnd starts equal to pStart, so the first move redraws a zero-size rectangle at the
		// press point.
		pEnd = pStart;
	}

	private void parent_MouseUp(object sender, MouseEventArgs e)
	{
		if (!IsEnabled)
			return;
		if (!fInSel)
			return;
		// The last rectangle is drawn again before pEnd takes the release point, and the final
		// rectangle is not drawn.
		drawSelRect(pStart, pEnd);
		pEnd.X = e.X;
		pEnd.Y = e.Y;
		Rectangle r = GraphicsHelper.createRectangleFromTwoPoints(pStart, pEnd);
		OnRectSelected(r);
		// Cleared after the event, so moves and releases without a new MouseDown are ignored.
		fInSel = false;
	}

	private void parent_MouseMove(object sender, MouseEventArgs e)
	{
		if (!IsEnabled)
			return;
		if (!fInSel)
			return;
		drawSelRect(pStart, pEnd);
		pEnd.X = e.X;
		pEnd.Y = e.Y;
		drawSelRect(pStart, pEnd);
	}
	public delegate void RectSelectedEventHandler(object sender, Rectangle r);
	RectSelectedEventHandler s;
	/// <summary>
	/// registriert zu aktivierender Delegiert bei Zeichnungsaenderung
	/// </summary>
	public event RectSelectedEventHandler RectSelected{
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add {s+=value;}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove {s-=value;}
	}
	protected void OnRectSelected(Rectangle r)
	{
		if (s!=null)
			s(this, r);
	}

}
}
