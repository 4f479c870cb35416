/*
 * Holds a control, an image and a point path, and owns a 100 ms Windows Forms timer while running.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace melsatix.drawing {
	/// <summary>
	/// Animation
	/// </summary>
	public class Animation {
		public Control	Control;
		public Image	Image;
		public Point[]	Path;
		
		Timer timer;
		
		public void start() {
			// A second start while running keeps the existing timer.
			if (timer != null)
				return;
			timer = new Timer();
			timer.Interval	= 100;
			timer.Tick		+= new EventHandler(timer_Tick);
			timer.Enabled	= true;
		}
		public void stop() {
			if (timer == null)
				return;
			timer.Enabled	= false;
			timer.Tick		-= new EventHandler(timer_Tick);
			timer.Dispose();
			// Cleared so a later start creates a fresh timer.
			timer			= null;
		}

		private void timer_Tick(object sender, System.EventArgs e) {
			
		}


	}//Animation
	
}//melsatix.drawing namespace
