/*
 * Browses the games of the PGN database shared in BrivalioApp.CurrentDb. A column of read-only
 * text boxes acts as a window onto the game list, and the scroll bar picks which game appears in
 * the top row. Focusing a row parses its leading game number, selects that game and shows its
 * details on the Info tab. Opening or closing a file replaces the shared database and the
 * remembered file name, then initControls rebuilds the view. SelectedIndex is -1 while no database
 * is open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using brivalio.db;
using brivalio.engine;


namespace brivalio.ui
{
	public class PgnForm : System.Windows.Forms.Form
	{
		private const int TBHeight=16;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miClosePgn;
		private System.Windows.Forms.MenuItem miOpenPgn;
		private System.Windows.Forms.TabPage tpSel;
		private System.Windows.Forms.VScrollBar sbGames;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Label labDB;
		private System.Windows.Forms.TextBox tbGameInfo;
		private TextBox []tbGameInfos;
		private int lastIndex;

		public PgnForm()
		{
			InitializeComponent();
			initControlsOnce();
			// The last file is reopened only when no database is already shared; otherwise the
			// current one is shown.
			if (BrivalioApp.CurrentDb == null)
			{
				openDb(BrivalioApp.Options.LastOpenDb);
			}
			initControls();
		}

		private void initControlsOnce()
		{
			// With the designer height of 222 and 16 pixels per row, 13 rows fit.
			int cnt=tpSel.Height/TBHeight;
			tbGameInfos=new TextBox[cnt];
			
			for (int i=0;i<cnt;i++)
			{
				TextBox tb=new TextBox();
				tb.Size=new Size(tpSel.Width-sbGames.Width,17);
				tb.Location=new Point(0,i*TBHeight);
				tb.ReadOnly=true;
				tb.GotFocus+=new EventHandler(tbGotFocus);
				tpSel.Controls.Add(tb);

				tbGameInfos[i]=tb;
			}

			// One page step moves one row fewer than the visible rows, so the bottom row of one
			// page becomes the top row of the next.
			sbGames.LargeChange=cnt-1;
			sbGames.Height=cnt*TBHeight;

			tbGameInfo.Size=new Size(tpSel.Width,tpSel.Height);

		}

		public int SelectedIndex
		{
			get 
			{
				if (BrivalioApp.CurrentDb==null) return -1;
				return lastIndex;
			}
		}

		private void tbGotFocus(object sender, EventArgs e)
		{
			try
			{
				TextBox tb=sender as TextBox;
				string s=tb.Text;
				// Row text starts with the 1-based game number and a space, so "12 A - B" gives
				// lastIndex 11. Blank rows have no space, IndexOf returns -1, Substring throws,
				// and the catch leaves the selection unchanged.
				s=s.Substring(0,s.IndexOf(" "));
				lastIndex=Convert.ToInt32(s)-1;
				if (SelectedIndex>=0)
				{
					tbGameInfo.Text=BrivalioApp.CurrentDb[SelectedIndex].ToString();
				}
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}

		

		private void scrollTo(int index)
		{
			IDatabase db=BrivalioApp.CurrentDb;
			if (db==null) return;

			int ind=index;
			// A negative start is clamped to the first game.
			if (ind < 0) ind=0;
			for (int i=0;i<tbGameInfos.Length;i++)
			{
				string s=null;
				// Rows past the last game are blanked.
				if (i+ind<db.Count)
				{
					IGameInfo gi=db[i+ind];	
					// This format is what tbGotFocus parses back into an index.
					s=String.Format("{0} {1} - {2}",i+ind+1,gi.getTag("White"),gi.getTag("Black"));
				}
				tbGameInfos[i].Text=s;
			}
		}
		
		private void initControls()
		{
			int i;
			for (i=0;i<tbGameInfos.Length;i++)
			{
				tbGameInfos[i].Text=null;
			}
			
			IDatabase db=BrivalioApp.CurrentDb;

			sbGames.Enabled=(db!=null);
			labDB.Text=(BrivalioApp.CurrentDb==null)?"":BrivalioApp.CurrentDb.Name;
		
			// With no database, every row stays empty and the scroll bar stays disabled.
			if (db==null) return;
			
			// The scroll range is set to the game count and the view returns to the first game,
			// which also becomes the selection.
			sbGames.Maximum=db.Count;
			sbGames.Value=0;
			scrollTo(0);
			lastIndex=0;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miOpenPgn = new System.Windows.Forms.MenuItem();
			this.miClosePgn = new System.Windows.Forms.MenuItem();
			this.labDB = new System.Windows.Forms.Label();
			this.tpSel = new System.Windows.Forms.TabPage();
			this.sbGames = new System.Windows.Forms.VScrollBar();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tbGameInfo = new System.Windows.Forms.TextBox();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.miOpenPgn);
			this.menuItem1.MenuItems.Add(this.miClosePgn);
			this.menuItem1.Text = "PGN";
			// 
			// miOpenPgn
			// 
			this.miOpenPgn.Text = "Open";
			this.miOpenPgn.Click += new System.EventHandler(this.miOpenPgn_Click);
			// 
			// miClosePgn
			// 
			this.miClosePgn.Text = "Close";
			this.miClosePgn.Click += new System.EventHandler(this.miClosePgn_Click);
			// 
			// labDB
			// 
			this.labDB.Location = new System.Drawing.Point(8, 272);
			this.labDB.Size = new System.Drawing.Size(240, 24);
			this.labDB.Text = "DB";
			// 
			// tpSel
			// 
			this.tpSel.Controls.Add(this.sbGames);
			this.tpSel.Location = new System.Drawing.Point(4, 22);
			this.tpSel.Size = new System.Drawing.Size(242, 222);
			this.tpSel.Text = "Sel";
			// 
			// sbGames
			// 
			this.sbGames.Location=new Point(224,0);
			this.sbGames.Maximum=91;
			this.sbGames.Size=new System.Drawing.Size(16,208);
			this.sbGames.ValueChanged+=new EventHandler(sbGames_ValueChanged);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.tbGameInfo);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Size = new System.Drawing.Size(242, 238);
			this.tabPage2.Text = "Info";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tpSel);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Location = new System.Drawing.Point(0, 24);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(250, 248);
			// 
			// tbGameInfo
			// 
			this.tbGameInfo.Multiline = true;
			this.tbGameInfo.ReadOnly = true;
			this.tbGameInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbGameInfo.Size = new System.Drawing.Size(240, 232);
			this.tbGameInfo.Text = "";
			// 
			// PgnForm
			// 
			this.ClientSize = new System.Drawing.Size(250, 349);
			this.Controls.Add(this.labDB);
			this.Controls.Add(this.tabControl1);
			this.Menu = this.mainMenu1;
			this.Text = "Brivalio Pgn ";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PgnForm_Closing);
		}
		#endregion

		private void openDb(string fName)
		{
			// The old database is closed and the remembered name cleared before opening. A failed
			// open, or a null name, then leaves no database and nothing to reopen next time.
			if (BrivalioApp.CurrentDb!=null)
			{
				BrivalioApp.CurrentDb.close();
			}

			BrivalioApp.CurrentDb=null;
			BrivalioApp.Options.LastOpenDb=null;

			if (fName==null) return;
			try
			{
				BrivalioApp.CurrentDb=brivalio.pgn.PgnDb.open(fName,false,null);
				// The name is remembered only after a successful open.
				BrivalioApp.Options.LastOpenDb=fName;
			}
			catch (Exception e)
			{
				e.ToString();
				MessageBox.Show("Error opening pgn file");
			}

		}

		private void miOpenPgn_Click(object sender, System.EventArgs e)
		{
			using (OpenFileDialog dlg=new OpenFileDialog())
			{
				dlg.Filter="Pgn Files (*.pgn)|*.pgn|All Files (*.*)|*.*";
				if (dlg.ShowDialog()!=DialogResult.OK) return;
				openDb(dlg.FileName);
			}
			// A cancelled dialog returns before this point, so the current view is kept.
			initControls();
		}

		private void miClosePgn_Click(object sender, System.EventArgs e)
		{
			openDb(null);
			initControls();
			labDB.Text="";
		}

		private void sbGames_ValueChanged(object sender, System.EventArgs e)
		{
			scrollTo(sbGames.Value);
		}

		private void PgnForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		
		}

	}
}
