/*
 * Paints the src rectangle of the form's shared bitmap into dest, both set by callers. When built
 * with an image, it then lays a translucent white wash (alpha 50) over dest and draws the whole
 * image scaled into it.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Wheel
{
    public class CPictureBox : PictureBox
    {
        /// <summary>
        /// Without an image, only the shared-bitmap region is painted.
        /// </summary>
        public CPictureBox(Form1 form1)
            : base()
        {
            this.form1 = form1;
        }

        Form1 form1;

        public Rectangle dest;
        public Rectangle src;

        bool withImage = false;
        Image img = null;
        SolidBrush brush = null;
        public CPictureBox(Form1 form1, Bitmap img) : base()
        {
            this.form1 = form1;
            this.img = img;
            withImage = true;
            brush = new SolidBrush(Color.FromArgb(50, 255, 255, 255));
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // form1.bmp must exist before the first paint.
            e.Graphics.DrawImage(form1.bmp, dest, src, GraphicsUnit.Pixel);
            if (withImage)
            {
                e.Graphics.FillRectangle(brush, dest);
                e.Graphics.DrawImage(img, dest, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
            }
        }
    }
}
