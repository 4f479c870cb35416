// Stand-in for melsatix.lic, the vendor's licence library. No key exists and none can be entered:
// the product is always unregistered, so IsEnough (the reminder is due) is always true.
using System;
using System.Drawing;

namespace melsatix.lic
{
	public class LicenseInfo
	{
		public static LicenseInfo load()
		{
			return new LicenseInfo();
		}

		public bool IsEnough
		{
			get { return true; }
		}

		public void close()
		{
		}

		/// <summary>
		/// Draws the unregistered notice in col, centred inside r.
		/// </summary>
		public static void drawRegReminder(Graphics gr, Rectangle r, Color col)
		{
			Font font=new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
			Brush br=new SolidBrush(col);
			StringFormat sf=new StringFormat();
			sf.Alignment=StringAlignment.Center;
			sf.LineAlignment=StringAlignment.Center;
			gr.DrawString("Unregistered version", font, br, r, sf);
			sf.Dispose();
			br.Dispose();
			font.Dispose();
		}
	}
}
