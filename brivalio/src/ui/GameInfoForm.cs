/*
 * Edits a chess game's header tags and result, then saves the game either to the open database or
 * to an autosave PGN file in the personal folder. The constructor copies the start position and
 * root from the application's current game into the given IGameInfo. initControls then fills the
 * text boxes, result buttons and save-target list from that object. On Save, readControls writes
 * the edited fields back into the same object before the game is added to the chosen database.
 * Cancel only closes the form, so the edited fields are never read back, though the constructor's
 * FEN and root changes remain on the object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


using melsatix.ce;
using brivalio.pgn;
using brivalio.db;
using brivalio.engine;




namespace brivalio.ui
{
	public class GameInfoForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Serves both as the list entry shown to the user and as the base of the file name, for
		/// example "Brivalio autosave.pgn".
		/// </summary>
		private const string AutosaveName="Brivalio autosave"; 
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TextBox tbWhite;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tbBlack;
		private System.Windows.Forms.TextBox tbEvent;
		private System.Windows.Forms.TextBox tbSite;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tbDate;
		private System.Windows.Forms.RadioButton rbWW;
		private System.Windows.Forms.RadioButton rbBW;
		private System.Windows.Forms.RadioButton rbRemis;
		private System.Windows.Forms.RadioButton rbLine;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button btSave;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.ComboBox cbSaveTo;
		/// <summary>
		/// Shared with the caller, so after a successful save the caller's object holds the edited
		/// tags and result.
		/// </summary>
		private IGameInfo GameInfo;

		public GameInfoForm (IGameInfo gi)
		{			
			GameInfo = gi;
			// The FEN tag (the position the game started from) and root are set from the current
			// game before the controls load, so the saved game keeps its position.
			GameInfo.setTag ("FEN", BrivalioApp.game.StartFen);
			GameInfo.Root = BrivalioApp.game.Root;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Registration happens after InitializeComponent, since the text box fields are null
			// until it runs.
			SipWatcher.add (tbEvent);
			SipWatcher.add (tbSite);
			SipWatcher.add (tbWhite);
			SipWatcher.add (tbBlack);
			SipWatcher.add (tbDate);
			// Must follow InitializeComponent, as it replaces the designer placeholder texts such
			// as "textBox2" with the game's tags.
			initControls ();			
		}

		private void initControls () {
			tbEvent.Text = GameInfo.getTag ("Event");
			tbSite.Text = GameInfo.getTag ("Site");
			tbWhite.Text = GameInfo.getTag ("White");
			tbBlack.Text = GameInfo.getTag ("Black");
			tbDate.Text = GameInfo.getTag ("Date");

			switch (GameInfo.Result) {
			case GameResultEnum.WW : rbWW.Checked = true; break;
			case GameResultEnum.BW : rbBW.Checked = true; break;
			case GameResultEnum.REMIS : rbRemis.Checked = true; break;
			default : rbLine.Checked = true; break;
			}

			// With no open database, the autosave entry is the only item and index 0 picks it.
			if (BrivalioApp.CurrentDb != null)
				cbSaveTo.Items.Add (BrivalioApp.CurrentDb.Name);
			cbSaveTo.Items.Add (AutosaveName);
			cbSaveTo.SelectedIndex = 0;
		}

		/// <summary>
		/// Each text box's text is written back as it stands, including empty text.
		/// </summary>
		private void readControls () {
			GameInfo.setTag ("Event", tbEvent.Text);
			GameInfo.setTag ("Site", tbSite.Text);
			GameInfo.setTag ("White", tbWhite.Text);
			GameInfo.setTag ("Black", tbBlack.Text);
			GameInfo.setTag ("Date", tbDate.Text);

			// An unchecked set of result buttons saves as Line.
			GameResultEnum result = GameResultEnum.LINE;
			if (rbWW.Checked) result = GameResultEnum.WW;
			if (rbBW.Checked) result = GameResultEnum.BW;
			if (rbRemis.Checked) result = GameResultEnum.REMIS;
			GameInfo.Result = result;
		}
		
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}


		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.tbWhite = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.rbWW = new System.Windows.Forms.RadioButton();
			this.rbBW = new System.Windows.Forms.RadioButton();
			this.rbRemis = new System.Windows.Forms.RadioButton();
			this.rbLine = new System.Windows.Forms.RadioButton();
			this.tbBlack = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.cbSaveTo = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.btSave = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.tbEvent = new System.Windows.Forms.TextBox();
			this.tbSite = new System.Windows.Forms.TextBox();
			this.tbDate = new System.Windows.Forms.TextBox();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 24);
			this.label1.Size = new System.Drawing.Size(72, 20);
			this.label1.Text = "White:";
			// 
			// tbWhite
			// 
			this.tbWhite.Location = new System.Drawing.Point(72, 24);
			this.tbWhite.Size = new System.Drawing.Size(160, 20);
			this.tbWhite.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 48);
			this.label2.Size = new System.Drawing.Size(56, 20);
			this.label2.Text = "Black:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(0, 96);
			this.label3.Size = new System.Drawing.Size(56, 20);
			this.label3.Text = "Site:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(0, 72);
			this.label4.Size = new System.Drawing.Size(64, 20);
			this.label4.Text = "Event:";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(0, 154);
			this.label5.Size = new System.Drawing.Size(40, 13);
			this.label5.Text = "Result:";
			// 
			// rbWW
			// 
			this.rbWW.Location = new System.Drawing.Point(56, 152);
			this.rbWW.Size = new System.Drawing.Size(40, 16);
			this.rbWW.Text = "1-0";
			// 
			// rbBW
			// 
			this.rbBW.Location = new System.Drawing.Point(96, 152);
			this.rbBW.Size = new System.Drawing.Size(40, 16);
			this.rbBW.Text = "0-1";
			// 
			// rbRemis
			// 
			this.rbRemis.Location = new System.Drawing.Point(136, 152);
			this.rbRemis.Size = new System.Drawing.Size(64, 16);
			this.rbRemis.Text = "1/2-1/2";
			// 
			// rbLine
			// 
			this.rbLine.Location = new System.Drawing.Point(200, 152);
			this.rbLine.Size = new System.Drawing.Size(48, 16);
			this.rbLine.Text = "Line";
			// 
			// tbBlack
			// 
			this.tbBlack.Location = new System.Drawing.Point(72, 48);
			this.tbBlack.Size = new System.Drawing.Size(160, 20);
			this.tbBlack.Text = "textBox2";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(0, 120);
			this.label6.Size = new System.Drawing.Size(40, 20);
			this.label6.Text = "Date:";
			// 
			// cbSaveTo
			// 
			this.cbSaveTo.Location = new System.Drawing.Point(56, 176);
			this.cbSaveTo.Size = new System.Drawing.Size(152, 21);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(0, 178);
			this.label7.Size = new System.Drawing.Size(56, 16);
			this.label7.Text = "Save To:";
			// 
			// btSave
			// 
			this.btSave.Location = new System.Drawing.Point(16, 216);
			this.btSave.Size = new System.Drawing.Size(56, 20);
			this.btSave.Text = "Save";
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(136, 216);
			this.btCancel.Text = "Cancel";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// tbEvent
			// 
			this.tbEvent.Location = new System.Drawing.Point(72, 72);
			this.tbEvent.Size = new System.Drawing.Size(160, 20);
			this.tbEvent.Text = "textBox3";
			// 
			// tbSite
			// 
			this.tbSite.Location = new System.Drawing.Point(72, 96);
			this.tbSite.Size = new System.Drawing.Size(160, 20);
			this.tbSite.Text = "textBox4";
			// 
			// tbDate
			// 
			this.tbDate.Location = new System.Drawing.Point(72, 120);
			this.tbDate.Size = new System.Drawing.Size(160, 20);
			this.tbDate.Text = "textBox5";
			// 
			// GameInfoForm
			// 
			this.ClientSize = new System.Drawing.Size(244, 263);
			this.ControlBox = false;
			this.Controls.Add(this.tbDate);
			this.Controls.Add(this.tbSite);
			this.Controls.Add(this.tbEvent);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btSave);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.cbSaveTo);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.tbBlack);
			this.Controls.Add(this.rbLine);
			this.Controls.Add(this.rbRemis);
			this.Controls.Add(this.rbBW);
			this.Controls.Add(this.rbWW);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbWhite);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.Text = "GameInfoForm";		

		}
		#endregion 
		

		private void btCancel_Click(object sender, System.EventArgs e)
		{
			Close ();
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Starting at null lets the catch block tell whether a database had been picked before
			// the failure.
			IDatabase savedb = null;
			try {
				readControls ();
				// The database is picked by matching its display name to the chosen item, so a
				// database named like the autosave entry is taken as the open database, not the
				// autosave file.
				if (BrivalioApp.CurrentDb!=null && BrivalioApp.CurrentDb.Name == (string)cbSaveTo.SelectedItem) {
					savedb = BrivalioApp.CurrentDb;
				}
				// The autosave file always goes to the home folder.
				if (savedb==null && AutosaveName==(string)cbSaveTo.SelectedItem) {
					string home = CeUtil.getSpecialFolderPath(CeUtil.SpecialFolderEnum.Personal);
					// With home as the personal folder, the path becomes home\Brivalio
					// autosave.pgn.
					savedb = PgnDb.open(home+"\\"+AutosaveName+".pgn",false, null);
				}

				// The cast assumes the IGameInfo passed in is a GameInfo; any other implementation
				// throws here and is reported as a save error.
				savedb.addGame ((GameInfo)GameInfo);

				// Only a database opened here is closed; the open database stays open for the rest
				// of the program.
				if (savedb!=BrivalioApp.CurrentDb) {
					savedb.close();
				}				
			} catch (Exception) {
				// A database opened here is closed on failure too.
				if (savedb!=null && savedb!=BrivalioApp.CurrentDb)
					savedb.close();
				MessageBox.Show("Error saving game");
				// Returning here keeps the form open, so the user can try again or cancel.
				return;
			}
			// The form closes only after the game has been added without an exception.
			Close ();
		}
	}
}
