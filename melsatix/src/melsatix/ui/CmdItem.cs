/*
 * Builds command entries that show up as menu items and, optionally, as toolbar buttons.
 * MainCmdItem puts a main menu and a toolbar on a form. The static CmdItem.add overloads create a
 * CmdItem, fill its fields and call register. register creates the MenuItem under a parent and,
 * when a toolbar and an image are given, a button whose image is appended to the toolbar's
 * ImageList. Clicks on the menu item or the button both end in OnClicked, which raises Clicked.
 * Enabled, Checked and the menu properties read the MenuItem directly, so register must have run
 * before they are used.
 */
using System;
using System.Windows.Forms;


namespace melsatix.ui
{
	public class MainCmdItem
	{
		public MainMenu mainMenu;
		public ToolBar tbMain;

		/// <summary>
		/// Creates the main menu and assigns it to the form, then adds a 508x22 toolbar at the
		/// top-left; this toolbar is what callers pass as the toolbar argument of CmdItem.add.
		/// </summary>
		public void init(Form form)
		{
			mainMenu = new MainMenu();
			form.Menu = mainMenu;
			tbMain = new ToolBar();
			tbMain.Location = new System.Drawing.Point(0, 0);
			tbMain.Size = new System.Drawing.Size(508, 22);
			form.Controls.Add(tbMain);
		}
	}

	public class CmdItem
	{
		public string Text;
		internal string TooltipText;
		/// <summary>
		/// Handler is added to the Clicked handlers only inside register, so assigning it
		/// afterwards has no effect.
		/// </summary>
		public EventHandler Handler;
		public object Bitmap;

		MenuItem mi;
		ToolBarButton tb;
		public Menu MyMenu
		{
			get { return mi; }
		}
		public MenuItem MyMenuItem
		{
			get { return mi; }
		}

		/// <summary>
		/// Reads the menu item's state; the setter also updates the toolbar button when one exists.
		/// </summary>
		public bool Enabled
		{
			get { return mi.Enabled; }
			set
			{
				mi.Enabled = value;
				if(tb!=null)
					tb.Enabled = value;
			}
		}

		System.Drawing.Bitmap ico2Bitmap(System.Drawing.Icon ico) 
		{
			System.Drawing.Bitmap globalBitmap = new System.Drawing.Bitmap(ico.Width, ico.Height);
			System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(globalBitmap);
			g.Clear(System.Drawing.Color.Transparent);
			System.Drawing.Imaging.ImageAttributes attr = new System.Drawing.Imaging.ImageAttributes();
			throw new Exception();
		}

		System.Drawing.Image Image
		{
			get
			{
				if(Bitmap is System.Drawing.Image) return Bitmap as System.Drawing.Image;
				if(Bitmap is System.Drawing.Icon) return ico2Bitmap(Bitmap as System.Drawing.Icon);
				return null;
			}
		}
		event EventHandler clickHandlers;
		public event EventHandler Clicked
		{
			add { clickHandlers += value; }
			remove { clickHandlers -= value; }
		}

		/// <summary>
		/// Every CmdItem on a toolbar subscribes to the same ButtonClick event, so each one ignores
		/// clicks on buttons that are not its own.
		/// </summary>
		void tbButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if(tb!=e.Button) return;
			OnClicked();
		}

		/// <summary>
		/// pc may be a Menu, a CmdItem (the new item becomes a sub-entry of that item's MenuItem)
		/// or a ContextCmdMenu (its ContextMenu is used); obar is used only if it is a ToolBar.
		/// </summary>
		public void register(object pc, object obar)
		{
			Menu parentMenu = pc as Menu;
			ToolBar tbbar = obar as ToolBar;
			if(pc is CmdItem)
			{
				CmdItem c = (CmdItem)pc;
				parentMenu = c.mi;
			}
			if(pc is ContextCmdMenu)
				parentMenu = (pc as ContextCmdMenu).cm;
			// main comand
            mi = new MenuItem();
            mi.Text = this.Text;
            mi.Click += new EventHandler(mi_Click);
			if(this.Handler!=null) clickHandlers += Handler;
			parentMenu.MenuItems.Add(mi);

			// toolbar
			if (tbbar == null) return;
			tb = new ToolBarButton();
			TooltipText = null; // no tooltips in ce0.6

			// A toolbar without an ImageList gets a new one with 16x16 images, which all later
			// buttons on that toolbar share.
			ImageList il = tbbar.ImageList;
			if(il==null)
			{
				il = new ImageList();
				il.ImageSize = new System.Drawing.Size(16,16);
				tbbar.ImageList = il;
			}
			// The image is appended, so its index is the count before adding: with three images
			// already present, the new button gets index 3.
			int len = il.Images.Count;
			if(Bitmap is System.Drawing.Image)
				il.Images.Add(Bitmap as System.Drawing.Image);
			if(Bitmap is System.Drawing.Icon)
				il.Images.Add((Bitmap as System.Drawing.Icon));

			tb.ImageIndex = len;
			tbbar.Buttons.Add(tb);
			tbbar.ButtonClick += new ToolBarButtonClickEventHandler(this.tbButtonClick); 
		}

		public static CmdItem add(object parentMenu, string text, EventHandler evh)
		{
			CmdItem I = new CmdItem();
			I.Text = text;
			I.Handler = evh;
			I.register(parentMenu, null);
			return I;
		}

		public static CmdItem add(object parentMenu, string text)
		{
			CmdItem I = new CmdItem();
			I.Text = text;
			I.register(parentMenu, null);
			return I;
		}


		public static CmdItem add(
			object parentMenu, 
			string text,
			EventHandler evh, 
			System.Drawing.Image bm,  object tb)
		{
			CmdItem I = new CmdItem();
			I.Text = text;
			I.Handler = evh;
			// Without an image no toolbar button is made, even if a toolbar was passed.
			if(bm==null) tb = null;
			I.Bitmap = bm;
			I.register(parentMenu, tb);
			return I;
		}

		public static CmdItem add(
			object parentMenu, 
			string text,
			EventHandler evh, 
			System.Drawing.Icon bm,  object tb)
		{
			CmdItem I = new CmdItem();
			I.Text = text;
			I.Handler = evh;
			if(bm==null) tb = null;
			I.Bitmap = bm;
			I.register(parentMenu, tb);
			return I;
		}

		public static CmdItem add(
			object parentMenu, 
			string text,
			string ttText,
			EventHandler evh, 
			System.Drawing.Icon bm,  object tb)
		{
			CmdItem I = new CmdItem();
			I.Text = text;
			I.Handler = evh;
			I.TooltipText = ttText;
			if(bm==null) tb = null;
			I.Bitmap = bm;
			I.register(parentMenu, tb);
			return I;
		}


		public static CmdItem add(
			object parentMenu, 
			string text,
			string ttText,
			EventHandler evh, 
			System.Drawing.Bitmap bm,  object tb)
		{
			CmdItem I = new CmdItem();
			I.Text = text;
			I.Handler = evh;
			I.TooltipText = ttText;
			if(bm==null) tb = null;
			I.Bitmap = bm;
			I.register(parentMenu, tb);
			return I;
		}

		// Now some utility functions inspired by pocket-tr

		public static void addHowTo(object parentMenu, string what, string txt)
		{
			// The caption is a localized prefix plus what. Once register has fixed the caption,
			// Text is reused to hold txt, which howToClick shows as the message body with the
			// caption as the title.
			CmdItem I = new CmdItem();
			I.Text = loc.L.format("How to §de:Hilfe zum ")+ what;
			I.Handler = new EventHandler(I.howToClick);
			I.register(parentMenu, null);
			I.Text = txt;
		}

		void howToClick(object sender, System.EventArgs e)
		{
			MessageBox.Show(Text, mi.Text);
		}
		void mi_Click(object sender, EventArgs e)
		{
			OnClicked();
		}

		/// <summary>
		/// Runs the Clicked subscribers and the Handler taken at register time, with this CmdItem
		/// as sender.
		/// </summary>
		protected void OnClicked()
		{
			if(clickHandlers==null) return;
			clickHandlers(this, EventArgs.Empty);
		}

		/// <summary>
		/// Maps to the toolbar button's toggle style; with no button it reads false and ignores
		/// writes.
		/// </summary>
		public bool RadioCheck
		{
			get
			{
				return tb!=null && tb.Style == ToolBarButtonStyle.ToggleButton;
			}
			set
			{
				if(tb==null) return;
				tb.Style = value ? ToolBarButtonStyle.ToggleButton : ToolBarButtonStyle.PushButton;
			}
		}
		/// <summary>
		/// Sets the menu check mark and the button's pushed state together.
		/// </summary>
		public bool Checked
		{
			get
			{
				return mi.Checked;
			}
			set
			{
				mi.Checked = value;
				if(tb==null) return;
				tb.Pushed = value;
			}
		}

		/// <summary>
		/// Changes only the menu item's caption.
		/// </summary>
		public void changeText(string newText, bool fTooltip)
		{
			mi.Text = newText;
		}
	}

}
