/*
 * Skin built from two embedded bitmaps, one per field colour, each a grid of two rows by seven
 * panes. initBitmap cuts every pane out onto the field colour, with the transparency colour keyed
 * out, and caches the results in fcBitmaps. getPiece only indexes that cache and never resizes, so
 * callers scale the image when drawing. setColor changes a field colour and rebuilds that colour's
 * panes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

using brivalio.engine;

namespace brivalio.ui
{
    public class DefaultSkin : ISkin
    {
        private Bitmap[] baseBitmaps = new Bitmap[2];
        /// <summary>
        /// Pure red in the sheets is treated as transparent.
        /// </summary>
        private Color transColor = Color.FromArgb(255, 0, 0);
        private Color[] backColors = new Color[2];

        // First index: 2 * field index (0 = black field, 1 = white field) + piece color (0 = black, 1 = white)
        // Second index: piece type, 0 = empty field
        private Bitmap[,] fcBitmaps = new Bitmap[4, 7];

       
        /// <summary>
        /// Example with a 210×60 sheet: panes are 30×30, and row 1, column 3 is copied from (90,
        /// 30). Each replaced cached bitmap is disposed first.
        /// </summary>
        private void initBitmap(ColorEnum fc) {
            int ind = ((int)fc + 1) / 2;
            Bitmap bm = baseBitmaps[ind];
            // Strip pixels in the transparency colour let the field colour show through.
            ImageAttributes ia = new ImageAttributes();
            ia.SetColorKey(transColor, transColor);
            for (int r = 0; r < 2; ++r) {
                for (int c = 0; c < 7; ++c) {
                    int panew = bm.Width / 7;
                    int paneh = bm.Height / 2;
                    Bitmap bit = new Bitmap(panew, paneh);
                    Graphics g = Graphics.FromImage(bit);
                    g.Clear(backColors[ind]);
                    g.DrawImage(bm,
                        new Rectangle(0, 0, panew, paneh),
                        c * panew, r * paneh, panew, paneh,
                        GraphicsUnit.Pixel, ia);
                    g.Dispose();
                    if (fcBitmaps[2 * ind + r, c] != null)
                        fcBitmaps[2 * ind + r, c].Dispose();
                    fcBitmaps[2 * ind + r, c] = bit;
                }
            }
            ia.Dispose();
        }


        public DefaultSkin() {
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("brivalio.ui.bfields.bmp");
            baseBitmaps[0] = new Bitmap(s);
            s.Close();
            s = Assembly.GetExecutingAssembly().GetManifestResourceStream("brivalio.ui.wfields.bmp");
            baseBitmaps[1] = new Bitmap(s);
            s.Close();
            // The field colours start as the top-left pixel of each sheet.
            backColors[0] = baseBitmaps[0].GetPixel(0, 0);
            backColors[1] = baseBitmaps[1].GetPixel(0, 0);
            initBitmap(ColorEnum.BLACK);
            initBitmap(ColorEnum.WHITE);
        }


        /// <summary>
        /// The first index is (int)fieldColor + 1 plus the piece-colour row, which matches 2 ×
        /// field index + row in initBitmap. Math.Abs gives the piece type column. psz is not used.
        /// </summary>
        public Bitmap getPiece(PieceEnum piece, ColorEnum fieldColor, int psz) {
            int ind0 = piece < 0 ? 0 : 1;
            int ind1 = Math.Abs((int)piece);
            int ind2 = ((int)fieldColor + 1);
            return fcBitmaps[ind2 + ind0, ind1];
        }


        /// <summary>
        /// Rebuilds all 14 cached bitmaps for this field colour, so the new colour shows behind
        /// every piece.
        /// </summary>
        public void setColor(ColorEnum fieldColor, Color val) {
            int ind = ((int)fieldColor + 1) / 2;
            backColors[ind] = val;
            initBitmap(fieldColor);
        }


        public Color getColor(ColorEnum fieldColor) {
            return backColors[((int)fieldColor + 1) / 2];
        }
    }
}
