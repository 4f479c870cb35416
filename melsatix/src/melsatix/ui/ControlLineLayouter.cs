using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace melsatix.ui
{
/// <summary>
/// den Container (wahrscheinlich StatusBar) mit vielen halbrechteckigen Controls
/// ordentlich anordnen. Die Breiten ergeben sich aus den PrefWidths, proportional
/// auf die Breite des Containers skaliert.
/// </summary>
public class ControlLineLayouter
{
	public int Top=0;
	public int Border=4;
	/// <summary>
	/// The tallest control added so far; it becomes the line height at resize.
	/// </summary>
	int LineHeight;
	ControlEntry[] entries = new ControlEntry[0];

	Control container;

	/// <summary>
	/// container don't has to be a StatusBar. It can be every Control, but the layouter,
	/// is alaways reacts upon Resizes by changing the controls
	/// </summary>
	/// <param name="container"></param>
	public ControlLineLayouter(Control container)
	{
		this.container = container;
		container.Resize+=new EventHandler(this.container_Resize);
		Form f = container as Form;
		if (f!=null)
			f.Closing+=new System.ComponentModel.CancelEventHandler(this.f_Closing);
	}

	/// <summary>
	/// Hinzufügen eines Controls. Der PrefWidth sollte i.d.R. .67-mal so gross sein
	/// wie der min
	/// </summary>
	/// <param name="ctl"></param>
	/// <param name="minWidth"></param>
	/// <param name="prefWidth"></param>
	public void add(Control ctl, int minWidth, int prefWidth)
	{
		ControlEntry ce = new ControlEntry();
		ce.ctl = ctl;
		// Only minWidth is stored; layout uses only prefWidth.
		LineHeight = Math.Max(ctl.Height, LineHeight);
		ce.minWidth = minWidth;
		ce.prefWidth = prefWidth;
		ArrayList al=new ArrayList(entries);
		al.Add(ce);
		// The array is rebuilt on each add; it is fine for the few controls of a status bar.
		entries = al.ToArray(typeof(ControlEntry)) as ControlEntry[];
	}

	public void layout(Rectangle rect)
	{
		int width = Border;
		int i;
		ControlEntry ce;
		for (i=0; i<entries.Length; i++)
		{
			ce = entries[i];
			width+=ce.prefWidth+Border;
		}
		// Scale factor for widths; with width 200, two entries of 50 and Border 4 the total is
		// 112, giving f about 1.79 and widths of 89. The borders are not scaled, so the line is
		// not exactly filled.
		double f = ((double)rect.Width)/width;
		for (i=0; i<entries.Length; i++)
		{
			ce = entries[i];
			ce.calcWidth = (int)(ce.prefWidth*f);
		}
		// Each control takes the full rect height, not its own.
		int top = rect.Height;
		int x=Border;
		for (int k=0; k<entries.Length; k++)
		{
			ControlEntry c= entries[k];
			c.ctl.Location = new Point(x, rect.Top);
			x+=Border+c.calcWidth;
			c.ctl.Size = new Size(c.calcWidth, top);
		}
	}

	private void container_Resize(object sender, EventArgs e)
	{
		Rectangle r = new Rectangle(0, Top, container.ClientSize.Width, LineHeight);
		layout(r);
	}

	private void container_Disposed(object sender, EventArgs e)
	{
	}

	class ControlEntry
	{
		public Control ctl;
		public int minWidth;
		public int prefWidth;
		public int calcWidth;
	}

	private void f_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Unsubscribes on closing so a closed form does not keep laying out; a cancelled close
		// keeps the layout.
		if (e.Cancel)
			return;
		container.Resize-=new EventHandler(this.container_Resize);
	}
}
}
