/*
 * Static helpers for Windows Forms dialogs: positioning forms, showing modal dialogs while hiding
 * or watching the parent, and putting OK, Cancel and Help buttons on a form's toolbar.
 * showDialogFormHideParent passes the form to a DialogEx. DialogEx records the foreground window,
 * hides the parent the first time the dialog paints or gets focus, and shows the parent and
 * restores the window when the dialog closes. Each addOK/addOKCancel overload creates an OKCancel,
 * which sets the form's DialogResult to OK at once and then sets it from toolbar clicks, running
 * the optional check before accepting OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Resources;
using solritec.ui;

using melsatix.ce;

namespace melsatix.ui
{
/// Typical Usage
/// InitializeComponent();
/// UIHelper.centerParent(this, null);
///  UIHelper.addOKCancel(this,
///    delegate(ref Control errCtl, ref String errMsg) { return form.checkForVars(ref errCtl, ref errMsg); }
///    );
public class UIHelper
{
	/// <summary>
	/// Returning false refuses OK. OKCancel passes errCtl and errMsg in as null and does not read
	/// them afterwards.
	/// </summary>
	public delegate bool CheckControlsDelegate(ref Control errCtl, ref String errMsg);

	public static void centerParent(Form f, Control parent)
	{
		// With no explicit parent and no f.Parent there is nothing to center on, so the location
		// is left unchanged.
		if (parent==null && f.Parent==null)
			return;
		if (parent==null)
			parent = f.Parent;
		Rectangle rp = parent.Bounds;
		Size s= f.Size;
		// Example: parent bounds at (100,50) sized 400x300 with a 200x100 form gives location
		// (100+100, 50+100) = (200,150).
		f.Location = new Point(rp.Left+(rp.Width-s.Width)/2, rp.Top+(rp.Height-s.Height)/2);
	}

	/// <summary>
	/// Example: rparent from Left 10 to Right 110 with a 40-wide control gives Left = 10+(100-40)/2
	/// = 40.
	/// </summary>
	public static void vertCenter(Control ctl, Rectangle rparent)
	{
		// Despite its name this sets only Left, centering across the width of rparent.
		ctl.Left = rparent.Left+(rparent.Right-rparent.Left-ctl.Width)/2;
	}

	public static void paintBlackBorder(Control c, Graphics gr)
	{
		Rectangle r = c.ClientRectangle;
		// DrawRectangle covers width+1 by height+1 pixels, so shrinking by one keeps the right and
		// bottom edges inside the client area.
		r.Width-=1;
		r.Height-=1;
		gr.DrawRectangle(Pens.Black, r);
	}

	public static DialogResult showDialogFormHideParent(Form dlg, Form parent)
	{
		DialogEx d = new DialogEx();
		d.dlg = dlg;
		d.parent = parent;
		return d.run();
	}


	public static DialogResult showDialog(Form dlg, Form parent)
	{
		// While the dialog is modal, each time the parent gets focus the window recorded on the
		// dialog's first paint is brought back to front. The handlers are removed after ShowDialog
		// returns.
		ParentWatcher pw = new ParentWatcher();
		pw.dlg = dlg;
		
		dlg.Paint+=new PaintEventHandler(pw.dlg_Paint);
		parent.GotFocus+=new EventHandler(pw.gotFocus);
		DialogResult res=dlg.ShowDialog();
		parent.GotFocus-=new EventHandler(pw.gotFocus);
		dlg.Paint-=new PaintEventHandler(pw.dlg_Paint);
		return res;
	}


	public static void addOKCancel(Form form)
	{
		addOKCancel(form, (String)null);
	}

	public static void addOKCancel(Form form, String helpId)
	{
		OKCancel oc = new OKCancel();
		oc.init(form, null, helpId);
	}
	public static void addOKCancel(Form form, String helpId, CheckControlsDelegate ccd)
	{
		OKCancel oc = new OKCancel();
		oc.init(form, ccd, helpId);
	}

	public static void addOK(Form form, CheckControlsDelegate ccd)
	{
		OKCancel oc = new OKCancel();
		// Must be set before init, because init builds the buttons at once.
		oc.hasCancel = false;
		oc.init(form, ccd, null);
	}

	public static void addOKCancel(Form form, CheckControlsDelegate ccd)
	{
		OKCancel oc = new OKCancel();
		oc.init(form, ccd, null);
	}

	public static void initForm(Form form, ref PersistentWindowState state)
	{
		initForm(form, ref state, null);
	}

	/// <summary>
	/// Initialized the Forms standard properties:
	///   Text, ControlBox, MinimizeBox, MaximizeBox
	/// </summary>
	public static void initForm(Form form, ref PersistentWindowState state, ToolBar tbMain)
	{
		form.Text = UIAppBase.Name;
		form.MinimizeBox = false;
		form.ControlBox = true;
		form.MaximizeBox = true;
		// state always comes back null.
		state = null;
	}

	public static void setFlatStyleToSystem(Control ctl)
	{
	}

	[Obsolete]
	public static void moveControlsForToolbar(Control ctl, ToolBar tb)
	{
	}


	/// <summary>
	/// Registrieren dieses Controls für das automatische Verkleinern in Verbindung
	/// mit dem Zeigen und Verschwindenlassen der SIP-Tastatur. Normalerweise wird
	/// das nur für Forms implementiert.
	/// </summary>
	/// <param name="ctl"></param>
	public static void addSipWatcher(Control ctl)
	{
		SipWatcher.add(ctl);
	}

	/// <summary>
	/// Zeigt den Farbdialog und gibt die dazu gelieferte Farbe zurück
	/// </summary>
	/// <param name="col"></param>
	/// <returns></returns>
	public static Color chooseColorDialog(Color col)
	{
		return CeUtil.chooseColorDialog(col);
	}

	class DialogEx
	{
		internal Form parent;
		internal Form dlg;

		internal DialogResult run()
		{
			// Taken before ShowDialog so that dlg_Closed can bring this window back to front.
			hw = CeAPI.GetForegroundWindow();
			dlg.Paint+=new PaintEventHandler(this.dlg_Paint);
			dlg.Closed+=new EventHandler(this.dlg_Closed);
			dlg.GotFocus+=new EventHandler(this.dlg_GotFocus);
			// Lets hideParent act only once, on whichever of Paint or GotFocus comes first.
			fFirst = true;
			DialogResult res=dlg.ShowDialog();
			dlg.Paint-=new PaintEventHandler(this.dlg_Paint);
			dlg.Closed-=new EventHandler(this.dlg_Closed);
			dlg.GotFocus-=new EventHandler(this.dlg_GotFocus);
			return res;
		}

		private void hideParent()
		{
			if (fFirst)
			{
				parent.Visible = false;
				fFirst = false;
				// Processes pending messages so the parent's hiding is handled before the dialog
				// continues.
				Application.DoEvents();
			}
		}

		void dlg_Paint(object sender, PaintEventArgs e)
		{
			hideParent();
		}

		void dlg_Closed(object sender, EventArgs e)
		{
			parent.Visible = true;
			Application.DoEvents();
			CeAPI.SetForegroundWindow(hw);
		}

		void dlg_GotFocus(object sender, EventArgs e)
		{
			hideParent();
		}

		bool fFirst;
		System.IntPtr hw;
	}
	class ParentWatcher
	{
		internal void gotFocus(object sender, EventArgs e)
		{
			CeAPI.SetForegroundWindow(hwDlg);
		}
		internal void dlg_Paint(object sender, PaintEventArgs e)
		{
			// Only the first paint records the handle; later paints keep the window taken then as
			// the dialog.
			if (hwDlg==IntPtr.Zero)
				hwDlg = CeAPI.GetForegroundWindow();
		}
		internal IntPtr hwDlg;
		internal Form dlg;
	}
	class OKCancel
	{
		Form form;
		internal bool hasOK=true;
		internal bool hasCancel=true;
		ToolBar toolBar;
		ToolBarButton tbbOk;
		ToolBarButton tbbCancel;
		ToolBarButton tbbHelp;
		CheckControlsDelegate ccd;
		string helpId;

		ToolBarButton addButton(String resName, ImageList il)
		{
			System.IO.Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
			Icon ico = new Icon(s);
			s.Close();
			// The new image's index is the count before adding; with OK already at 0, Cancel gets
			// 1.
			int idx = il.Images.Count;
			il.Images.Add(ico);
			ToolBarButton tb = new ToolBarButton();
			tb.ImageIndex = idx;
			toolBar.Buttons.Add(tb);
			return tb;
		}

		void addToolbarButtons()
		{
			if (toolBar==null)
			{
				// Reuses the first ToolBar among the form's direct controls. A bottom-docked one
				// is created only if there is none.
				foreach (Control c in form.Controls)
				{
					if (!(c is ToolBar))
						continue;
					toolBar = c as ToolBar;
					break;
				}
			}
			if (toolBar==null)
			{
				toolBar = new ToolBar();
				// At the bottom, where Windows CE shows it with the menu.
				toolBar.Dock = DockStyle.Bottom;
				form.Controls.Add(toolBar);
			}
			ImageList il = toolBar.ImageList;
			if (il==null)
			{
				il = new ImageList();
				il.ImageSize = new Size(16,16);
				toolBar.ImageList = il;
			}
			if (hasOK)
				tbbOk = addButton("melsatix.res.Ok.ico", il);
			if (hasCancel)
				tbbCancel = addButton("melsatix.res.Cancel.ico", il);
			if (helpId!=null)
				tbbHelp = addButton("melsatix.res.Help.ico", il);
			toolBar.ButtonClick+=new ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
		}

		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Cancel first tells an IValidateIgnorer form to skip validation, then sets the
			// result.
			if (e.Button==tbbCancel)
			{
				ui.dlg.IValidateIgnorer ig = form as ui.dlg.IValidateIgnorer;
				if (ig!=null)
					ig.IgnoreValidate = true;
				form.DialogResult = DialogResult.Cancel;
			}
			Control errCtl = null;
			String errStr= null;
			if (e.Button==tbbOk)
			{
				// A failing check returns without touching DialogResult; with no check, OK is
				// accepted directly.
				if (ccd!=null && !ccd(ref errCtl, ref errStr))
					return;
				form.DialogResult = DialogResult.OK;
			}
			if (e.Button==tbbHelp)
				btHelp_Click(null,null);
		}

		internal void init(Form f, CheckControlsDelegate ccd, String helpId)
		{
			form = f;
			this.ccd = ccd;
			// OK is the result before any button is pressed.
			form.DialogResult=DialogResult.OK;
			this.helpId = helpId;

			addToolbarButtons();
		}
		void btHelp_Click(object sender, EventArgs e)
		{
			UIAppBase.showHelp(helpId);
		}
	}
}
}
