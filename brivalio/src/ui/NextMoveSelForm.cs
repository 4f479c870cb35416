/*
 * Shows a small borderless popup, centered over its parent, that lists candidate moves as numbered
 * SAN text. It closes as soon as one is picked and leaves that move's list index in Result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using brivalio.db;
using brivalio.engine;
using melsatix.ui;

namespace brivalio.ui
{
	public class NextMoveSelForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox lbMoves;
		private System.Windows.Forms.Label label1;
		private brivalio.db.MoveNode[] moves;
		public int Result;

		public NextMoveSelForm(Form parent, MoveNode[] moves)
		{
			InitializeComponent();

			UIHelper.centerParent(this, parent);

			this.moves=moves;
			// Item i shows moves[i], so the index the user selects maps directly onto the moves
			// array.
			for (int i=0;i<moves.Length;i++)
			{
				lbMoves.Items.Add(moves[i].NumberedSanString);
			}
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
			this.lbMoves = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();

			this.lbMoves.Location = new System.Drawing.Point(16, 32);
			this.lbMoves.Size = new System.Drawing.Size(80, 93);
			this.lbMoves.SelectedIndexChanged += new System.EventHandler(this.lbMoves_SelectedIndexChanged);

			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.Text = "Select Move";

			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(120, 144);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbMoves);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.NextMoveSelForm_Paint);
	
		}
		#endregion

		private void lbMoves_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Result is only written here. A form closed any other way leaves Result at its
			// previous value, which is 0 on a new form, the same as picking the first move.
			Result=lbMoves.SelectedIndex;
			Close();
		}

		private void NextMoveSelForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The form has no border style, so a black frame is drawn by hand on every paint.
			UIHelper.paintBlackBorder(this,e.Graphics);
		}


	}
}
