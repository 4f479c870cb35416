// Stand-in for melsatix.ce, the Windows CE platform layer the library was written for. It is
// built on what Windows Forms and System.Drawing offer under Mono; there is no soft keyboard (SIP).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace melsatix.ce
{
	public class CeUtil
	{
		public enum SpecialFolderEnum { Personal }

		public static string Owner
		{
			get { return Environment.UserName; }
		}

		public static string getSpecialFolderPath(SpecialFolderEnum folder)
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}

		/// <summary>
		/// Starts exe with args; false when the process cannot be started.
		/// </summary>
		public static bool processExecute(string exe, string args)
		{
			try
			{
				Process.Start(exe, args);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static string getModuleFileName(int module)
		{
			Assembly ass=Assembly.GetEntryAssembly();
			if(ass==null)
				ass=Assembly.GetExecutingAssembly();
			return ass.Location;
		}

		/// <summary>
		/// The given colour comes back when the dialog is cancelled.
		/// </summary>
		public static Color chooseColorDialog(Color col)
		{
			ColorDialog dlg=new ColorDialog();
			dlg.Color=col;
			if(dlg.ShowDialog()==DialogResult.OK)
				col=dlg.Color;
			dlg.Dispose();
			return col;
		}

		public static void showSip(bool fShow)
		{
		}
	}

	public class CeAPI
	{
		public const int LOGPIXELSX=88;

		/// <summary>
		/// A device context is a handle on a Graphics of the window, IntPtr.Zero meaning the screen.
		/// </summary>
		public static IntPtr GetDC(IntPtr hwnd)
		{
			return GCHandle.ToIntPtr(GCHandle.Alloc(Graphics.FromHwnd(hwnd)));
		}

		public static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
		{
			GCHandle h=GCHandle.FromIntPtr(hdc);
			((Graphics)h.Target).Dispose();
			h.Free();
			return 1;
		}

		public static int GetDeviceCaps(IntPtr hdc, int index)
		{
			Graphics gr=(Graphics)GCHandle.FromIntPtr(hdc).Target;
			return (int)(index==LOGPIXELSX ? gr.DpiX : gr.DpiY);
		}

		/// <summary>
		/// r is in screen coordinates; drawing it twice removes it again.
		/// </summary>
		public static bool DrawFocusRect(IntPtr hdc, Rectangle r)
		{
			ControlPaint.DrawReversibleFrame(r, SystemColors.Control, FrameStyle.Dashed);
			return true;
		}

		public static IntPtr GetForegroundWindow()
		{
			Form f=Form.ActiveForm;
			return f==null ? IntPtr.Zero : f.Handle;
		}

		public static bool SetForegroundWindow(IntPtr hwnd)
		{
			Form f=Control.FromHandle(hwnd) as Form;
			if(f==null)
				return false;
			f.Activate();
			return true;
		}
	}

	/// <summary>
	/// Would shrink a control while the soft keyboard shows; there is none here.
	/// </summary>
	public class SipWatcher
	{
		public static void add(Control ctl)
		{
		}
	}
}
