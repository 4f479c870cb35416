/*
 * PersistentWindowState is a mutable snapshot of a form's position, size and window state. The
 * watcher applies it on Load and then keeps it current from Move and Resize. It raises
 * LoadStateEvent after applying and SaveStateEvent on closing, so the owner can store the
 * snapshot.
 */
using Microsoft.Win32;
using System;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace melsatix.ui {

	/// <summary>
	/// Summary description for PersistentState.
	/// </summary>

	public class PersistentWindowState {

		public Point Position;
		public Size Size;
		public FormWindowState WindowState;
		public PersistentWindowState(Form f) {
			Position = f.Location;
			Size = f.Size;
			WindowState = f.WindowState;
		}/* PersistentWindowState.ctor */
	}
	/// <summary>
	/// Summary description for PersistentWindowState.
	/// </summary>
	public class PersistentWindowStateWatcher :  Component {

		public delegate void WindowStateDelegate(object sender, object key);

		public event WindowStateDelegate LoadStateEvent;
		public event WindowStateDelegate SaveStateEvent;

		Form form;
		PersistentWindowState ws;
		bool isLoaded;
		bool fAllowSaveMinimized = false;
		public PersistentWindowStateWatcher(PersistentWindowState ws, Form f) {
			this.ws				= ws;
			form				= f;
			form.Closing		+= new CancelEventHandler(OnClosing);
			form.Resize			+= new EventHandler(OnResize);
			form.Move			+= new EventHandler(OnMove);
			form.Load			+= new EventHandler(OnLoad);
		}

		public bool AllowSaveMinimized {
			set {
				fAllowSaveMinimized = value;
			}
		}


		private void OnResize(object sender, EventArgs e) {
			// Until Load has applied the snapshot, designer-time resizes and moves are ignored so
			// they cannot overwrite it.
			if (!isLoaded)
				return;
			// Bounds are recorded only in the normal state, so maximizing keeps the restore
			// bounds.
			if (form.WindowState == FormWindowState.Normal)
				ws.Size = form.Size;
		}
		private void OnMove(object sender, EventArgs e) {
			if (!isLoaded)
				return;
			if (form.WindowState == FormWindowState.Normal)
				ws.Position = form.Location;
			ws.WindowState = form.WindowState;
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
			if (!isLoaded)
				return;
			if (SaveStateEvent != null)
				SaveStateEvent(this, null);
		}//OnClosing
		private void OnLoad(object sender, EventArgs e) {
			form.Location = ws.Position;
			// The saved size is applied only to sizable borders; fixed dialogs keep their designed
			// size.
			if (form.FormBorderStyle == FormBorderStyle.Sizable || form.FormBorderStyle	== FormBorderStyle.SizableToolWindow)
				form.Size = ws.Size;
			form.WindowState = ws.WindowState;
			if (LoadStateEvent != null)
				LoadStateEvent(this, null);
			// Set last, so the Move and Resize caused by the assignments above are not recorded.
			isLoaded = true;
		}//OnLoad
	}
}
