/*
 * Saves and restores a form's position, size and window state. PersistentWindowState is the plain
 * record. PersistentWindowStateWatcher hooks the form's Load, Move, Resize and Closing events. At
 * load it copies a supplied record onto the form, and while the form is shown it keeps the record
 * current. It raises LoadStateEvent after restoring and SaveStateEvent on closing.
 */
using System;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace solritec.ui
{
	public class PersistentWindowState
	{
		public Point Position;
		public Size Size;
		public System.Windows.Forms.FormWindowState WindowState;

		public PersistentWindowState(Form f)
		{
			Position = f.Location;
			Size = f.Size;
			WindowState = f.WindowState;
		}
	}

	public class PersistentWindowStateWatcher : Component
	{
		/// <summary>
		/// Handlers get the watcher as sender and null as key.
		/// </summary>
		public delegate void WindowStateDelegate(object sender, object key);
		event WindowStateDelegate loadStateHandlers;
		public event WindowStateDelegate LoadStateEvent
		{
			add { loadStateHandlers+=value; }
			remove { loadStateHandlers-=value; }
		}

		event WindowStateDelegate saveStateHandlers;
		public event WindowStateDelegate SaveStateEvent
		{
			add { saveStateHandlers+=value; }
			remove { saveStateHandlers-=value; }
		}

		Form form;
		PersistentWindowState ws;
		bool fAllowSaveMinimized = false;
		bool isLoaded;
		bool fhasWindowsState;
		/// <summary>
		/// ws is passed by reference: when it is null, a record is built from the form's current
		/// values and written back to the caller's variable, and the form is left unchanged at
		/// load.
		/// </summary>
		public PersistentWindowStateWatcher(ref PersistentWindowState ws, Form f)
		{
			fhasWindowsState = ws!=null;
			if(ws==null) ws = new PersistentWindowState(f);
			this.ws=ws;
			this.form = f;
			form.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			form.Resize += new System.EventHandler(OnResize);
			form.Move += new System.EventHandler(OnMove);
			form.Load += new System.EventHandler(this.OnLoad);
		}

		public bool AllowSaveMinimized
		{
			set { fAllowSaveMinimized = value; }
		}

		/// <summary>
		/// Size is tracked only in the normal state, so maximizing or minimizing does not overwrite
		/// the restore bounds.
		/// </summary>
		void OnResize(object sender, System.EventArgs e)
		{
			if(!isLoaded) return;
			if(form.WindowState==FormWindowState.Normal)
				ws.Size = form.Size;
		}
		void OnMove(object sender, System.EventArgs e)
		{
			if(!isLoaded) return;
			if(form.WindowState==FormWindowState.Normal)
				ws.Position = form.Location;
			ws.WindowState = form.WindowState;
		}

		/// <summary>
		/// Raises SaveStateEvent and stops tracking, so later moves or resizes no longer change the
		/// record.
		/// </summary>
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(!isLoaded) return;
			if(saveStateHandlers!=null) saveStateHandlers(this, null);
			isLoaded = false;
		}

		void OnLoad(object sender, System.EventArgs e)
		{
			if(!fhasWindowsState)
			{
				isLoaded = true;
				fhasWindowsState = true;
				return;
			}

			form.Location = ws.Position;
			// Only resizable borders get the saved size; fixed-size forms keep their designed
			// size.
			if(form.FormBorderStyle==FormBorderStyle.Sizable
				||form.FormBorderStyle==FormBorderStyle.SizableToolWindow)
				form.Size = ws.Size;			
			form.WindowState = ws.WindowState;

			if(loadStateHandlers!=null) loadStateHandlers(this, null);
			isLoaded = true;
		}
	}

	public class UIAppOptions
	{
		public PersistentWindowState mainWinPos;
	}
}
