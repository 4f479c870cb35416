/*
 * Dialog for time per move, showing the engine's thinking, blunder (easy) mode with its strength,
 * and how many principal variations to analyse. The constructor loads every setting except move
 * time from the shared BrivalioApp.Options. init loads the move time from a TimeControl, and
 * setValues writes everything back. Call init before the dialog is shown and setValues after it
 * closes. Otherwise the move time field starts at 0, or the edits are lost.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using brivalio.engine;
using melsatix.ce;

namespace brivalio.ui
{
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.NumericUpDown nudMoveTime;
		public brivalio.engine.TimeControl Tc;
		private System.Windows.Forms.CheckBox cbShowThinking;
		private System.Windows.Forms.CheckBox cbBlunder;
		private System.Windows.Forms.TrackBar tbBlunder;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown nudPVCount;

		public Options()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			cbShowThinking.Checked=BrivalioApp.Options.ShowThinking;

			cbBlunder.Checked=BrivalioApp.Options.EngineParams.EasyMode;
			// The trackbar's enabled state has to match the checkbox when the dialog opens. Later
			// changes come through cbBlunder_CheckStateChanged.
			setBlunder(BrivalioApp.Options.EngineParams.EasyMode);
			// The trackbar range is 0 to 300. A stored EasyValue outside that range makes TrackBar
			// throw here.
			tbBlunder.Value=BrivalioApp.Options.EngineParams.EasyValue;
			// The control accepts 1 to 7. NumericUpDown throws on a stored count outside that
			// range.
			nudPVCount.Value=BrivalioApp.Options.EngineParams.AnalyzePVCount;

			SipWatcher.add(nudPVCount);
			SipWatcher.add(nudMoveTime);

		}
		public void init (TimeControl tc)
		{
			// TimeControl keeps milliseconds and the field shows seconds, so 5000 appears as 5.
			// The field's maximum is 10000 seconds.
			nudMoveTime.Value=tc.MoveTime/1000;
		}

		private void setBlunder (bool b)
		{
			tbBlunder.Enabled=b;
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
			this.label1 = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.nudMoveTime = new System.Windows.Forms.NumericUpDown();
			this.cbShowThinking = new System.Windows.Forms.CheckBox();
			this.cbBlunder = new System.Windows.Forms.CheckBox();
			this.tbBlunder = new System.Windows.Forms.TrackBar();
			this.label2 = new System.Windows.Forms.Label();
			this.nudPVCount = new System.Windows.Forms.NumericUpDown();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.Text = "Time per move (sec):";
			// 
			// nudMoveTime
			// 
			this.nudMoveTime.Location = new System.Drawing.Point(160, 14);
			this.nudMoveTime.Maximum = new System.Decimal(new int[] {
																		10000,
																		0,
																		0,
																		0});
			this.nudMoveTime.Size = new System.Drawing.Size(72, 20);
			//
			// cbShowThinking
			//
			this.cbShowThinking.Location=new System.Drawing.Point(8,144);
			this.cbShowThinking.Size=new System.Drawing.Size(100,16);
			this.cbShowThinking.Text="Show thinking";
			// 
			// cbBlunder
			// 
			this.cbBlunder.Location = new System.Drawing.Point(8, 48);
			this.cbBlunder.Size = new System.Drawing.Size(144, 16);
			this.cbBlunder.Text = "Computer blunders";
			this.cbBlunder.CheckStateChanged += new System.EventHandler(this.cbBlunder_CheckStateChanged);

	
			// 
			// tbBlunder
			// 
			this.tbBlunder.LargeChange = 20;

			this.tbBlunder.Location = new System.Drawing.Point(8, 72);
			this.tbBlunder.Maximum = 300;
			this.tbBlunder.Size = new System.Drawing.Size(208, 42);
			this.tbBlunder.TickFrequency = 20;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 114);
			this.label2.Size = new System.Drawing.Size(136, 16);
			this.label2.Text = "PV Count for analysis:";
			// 
			// nudPVCount
			// 
			this.nudPVCount.Location = new System.Drawing.Point(168, 112);
			this.nudPVCount.Maximum = new System.Decimal(new int[] {
																	   7,
																	   0,
																	   0,
																	   0});
			this.nudPVCount.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.nudPVCount.Size = new System.Drawing.Size(56, 20);
			this.nudPVCount.Value = new System.Decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			// 
			// Options
			// 
			this.BackColor = SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(234, 295);
			this.Controls.Add(this.nudPVCount);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbBlunder);
			this.Controls.Add(this.cbBlunder);
			this.Controls.Add(this.cbShowThinking);
			this.Controls.Add(this.nudMoveTime);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Text = "Brivalio Options";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Options_Closing);
		}
		#endregion

		private void Options_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// Writes the dialog back. Seconds become milliseconds (5 becomes 5000), and the type is
		/// always set to ControlledType. Engine settings go straight into the shared
		/// BrivalioApp.Options.
		/// </summary>
		public void setValues(TimeControl tc)
		{
			int mt=decimal.ToInt32(nudMoveTime.Value)*1000;
			tc.MoveTime=mt;
			tc.Type=TimeControlTypeEnum.ControlledType;
			BrivalioApp.Options.ShowThinking=cbShowThinking.Checked;
			EngineParameter ep=BrivalioApp.Options.EngineParams;
			ep.EasyMode=cbBlunder.Checked;
			ep.EasyValue=tbBlunder.Value;
			ep.AnalyzePVCount=decimal.ToInt32(nudPVCount.Value);
		}

		private void cbBlunder_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Unchecking greys out the strength slider but keeps its value.
			setBlunder(cbBlunder.Checked);
		}

	}
}
