/*
 * Borderless popup centered on its parent that asks whether a new move starts a new main line or a
 * new variation. Each visible button stores its choice in Result and closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using brivalio.engine;
using melsatix.ui;

namespace brivalio.ui
{
	public class VarSelForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btNewPV;
		private System.Windows.Forms.Button btNewVar;
		private System.Windows.Forms.Button button3;
		/// <summary>
		/// Result holds the enum's default until a button sets it.
		/// </summary>
		public Game.VariantType Result;

		public VarSelForm(Form parent)
		{
			InitializeComponent();
			UIHelper.centerParent(this, parent);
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
			this.btNewPV = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.btNewVar = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			// 
			// btNewPV
			// 
			this.btNewPV.Location = new System.Drawing.Point(16, 56);
			this.btNewPV.Size = new System.Drawing.Size(136, 20);
			this.btNewPV.Text = "New Main Line";
			this.btNewPV.Click += new System.EventHandler(this.btNewPV_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 8);
			this.label1.Size = new System.Drawing.Size(128, 32);
			this.label1.Text = "Where do you want to put the move in?";
			// 
			// btNewVar
			// 
			this.btNewVar.Location = new System.Drawing.Point(16, 88);
			this.btNewVar.Size = new System.Drawing.Size(136, 20);
			this.btNewVar.Text = "New Variation";
			this.btNewVar.Click += new System.EventHandler(this.btNewVar_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(16, 120);
			this.button3.Size = new System.Drawing.Size(136, 20);
			this.button3.Text = "Overwrite";
			this.button3.Visible = false;
			// 
			// VarSelForm
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(170, 120);
			this.ControlBox = false;
			this.Controls.Add(this.button3);
			this.Controls.Add(this.btNewVar);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btNewPV);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "VarSelForm";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.VarSelForm_Paint);

		}
		#endregion

		private void btNewPV_Click(object sender, System.EventArgs e)
		{
			Result=Game.VariantType.MainLine;
			Close();
		}

		private void btNewVar_Click(object sender, System.EventArgs e)
		{
			// "New Variation" is recorded as a StrongVariant.
			Result=Game.VariantType.StrongVariant;
			Close();
		}

		private void VarSelForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// With no border style, the frame is drawn by hand on each paint.
			UIHelper.paintBlackBorder(this,e.Graphics);
		}
	}
}
