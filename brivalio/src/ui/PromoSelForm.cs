/*
 * Borderless popup, centered on the primary screen's working area, that shows the four promotion
 * pieces in a row in SideColor. A click on a piece stores it in PromotePiece and closes the form.
 * SideColor must be set before the form first paints.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using brivalio.engine;
using melsatix.ui;

namespace brivalio.ui
{
	public class PromoSelForm : System.Windows.Forms.Form
	{
		int size;
		int margin=4;
		/// <summary>
		/// The array order sets both the drawing order and the mapping from clicked column to
		/// piece.
		/// </summary>
		static PieceEnum[] pieceOrder=new PieceEnum[]{PieceEnum.Queen,PieceEnum.Knight,PieceEnum.Rook,PieceEnum.Bishop};
		public ColorEnum SideColor;
		public PieceEnum PromotePiece;

		public PromoSelForm()
		{
			InitializeComponent();
			this.size=32;

			Rectangle r=Screen.PrimaryScreen.WorkingArea;
			// With size 32 and margin 4, the client area is 4*32+8 = 136 by 40. This replaces the
			// designer size.
			Size sz=new Size(size*pieceOrder.Length + 2*margin,size + 2*margin);
			ClientSize=sz;
			Location=new Point(r.Left+(r.Width-sz.Width)/2, r.Top+(r.Height-sz.Height)/2);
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
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.BackColor = SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(226, 55);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;

			this.MouseDown+= new MouseEventHandler(PromoSelForm_MouseDown);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.PromoSelForm_Paint);

		}
		#endregion

		private void PromoSelForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			brivalio.ui.skin.ISkin skin=BrivalioApp.Skin;
			ImageAttributes ia=new ImageAttributes();
			Color backGround=skin.getColor(ColorEnum.Black);
			// Pieces are drawn from black-field bitmaps. The skin's black field color is keyed out
			// so that only the piece shows on the form background.
			ia.SetColorKey(backGround,backGround);
			for (int i=0;i<pieceOrder.Length;i++)
			{
				PieceEnum pe=PieceHelper.getColoredPiece(SideColor,pieceOrder[i]);
				Bitmap bmp=skin.getPiece(pe,ColorEnum.Black,size);
				e.Graphics.DrawImage(bmp,new Rectangle(i*size+margin,margin,size,size),0,0,bmp.Width,bmp.Height,GraphicsUnit.Pixel,ia);
			}
			ia.Dispose();
		}

		private void PromoSelForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The column comes from x alone, so x=70 gives (70-4)/32 = 2, the Rook. Clicks right
			// of the last piece give 4 and are ignored.
			int n=(e.X-margin) / size;
			if (n < 0 || n >= pieceOrder.Length) return;
			PromotePiece=pieceOrder[n];
			Close();
		}

	}
}
