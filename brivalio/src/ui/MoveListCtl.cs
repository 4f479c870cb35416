/*
 * A control that paints the text of a move string builder as one block of Arial 12 at its top-left
 * corner and frames the area left of a vertical scroll bar in red; on every resize the scroll bar
 * is moved to the right edge and given the full height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace brivalio.ui
{
	/// <summary>
	/// Summary description for MoveListCtl.
	/// </summary>
	public class MoveListCtl : System.Windows.Forms.Control
	{
		private db.MoveStringBuilder msb;
		private System.Drawing.Font textFont;
		private System.Windows.Forms.VScrollBar scrollBar;

		public db.MoveStringBuilder MoveString
		{
			get { return(msb); }
			// Setting a new builder invalidates the control, so the next paint shows its text.
			set { msb=value; Invalidate(); }
		}

		public MoveListCtl()
		{
			BackColor=Color.White;
			scrollBar=new VScrollBar();
			Controls.Add(scrollBar);
			textFont=new System.Drawing.Font("Arial",12);
			Resize+=new EventHandler(MoveListCtl_Resize);
			Paint+=new PaintEventHandler(MoveListCtl_Paint);
		}

		private class LineInfo
		{
			private int startCharInfo;
		}

		private void MoveListCtl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// With no builder assigned nothing is drawn, not even the red frame.
			if(msb==null)
				return;
			string s=msb.ToString();
			Graphics gr=e.Graphics;
			SizeF sz=gr.MeasureString(s,textFont);
			gr.DrawString(s,textFont,Brushes.Black,new RectangleF(0,0,sz.Width,sz.Height));
			Rectangle rect=new Rectangle(0,0,scrollBar.Left-1,Height-1);
			gr.DrawRectangle(Pens.Red,rect);
		}

		protected override void  Dispose(bool disposing)
		{
			if(textFont!=null)
				textFont.Dispose();
			textFont=null;
			base.Dispose (disposing);
		}

		private void MoveListCtl_Resize(object sender, System.EventArgs e)
		{
			scrollBar.Location=new Point(Width-scrollBar.Width,0);
			scrollBar.Height=Height;	
		}
	}
}
