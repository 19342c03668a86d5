/*
 * Builds a draggable strip from an image. The strip is 1.4 times the image's length along one
 * axis, and the image's leading pixels are repeated after its end. For year strips it also marks
 * the form's today value, takes the form's context menu and uses an 8-pixel snap instead of 4. A
 * press records the press position and registers the panel as form1.pushedPanel. Each drag move
 * reports a snapped, zoom-scaled distance to form1.ChangeOffset, and releasing after a left-button
 * drag calls form1.UpdateAll. MoveTo places the panel at zero plus a wrapped difference times
 * zoom, and JumpTo restores the constructor's delta before doing the same.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Wheel
{
    public class CPanel : Panel
    {
        private Bitmap bmp;
        private bool year;
        private bool vertical;
        private int pressPosition;
        /// <summary>
        /// Base coordinate (Left or Top) that MoveTo adds the scaled difference to.
        /// </summary>
        public int zero;
        public int zoom;
        private Form1 form1;
        public bool mouseDown;
        private int delta;
        private int originalDelta;
        // 1 normal, -1 mirrored
        private int opposite;

        /// <summary>
        /// Snap step in pixels for drag distances.
        /// </summary>
        private int grid;

        public CPanel(Form1 f, bool vertical, bool year, Stream image, int zero, int delta, int opposite, int zoom)
        {
            this.opposite = opposite;
            this.originalDelta = delta;
            this.delta = delta;
            this.year = year;
            this.zero = zero;
            this.zoom = zoom;
            this.form1 = f;
            this.vertical = vertical;

            MouseDown += CPanel_MouseDown;
            MouseMove += CPanel_MouseMove;
            MouseUp += CPanel_MouseUp;

            // The image is read from the stream, marked, copied into bmp and disposed at the end;
            // only bmp is kept.
            Bitmap img = new Bitmap(image);
            if (year)
            {
                grid = 8;
                ContextMenu = form1.cntxtMenu;
            }
            else
            {
                grid = 4;
            }

            if (!vertical)
            {
                Width = (int)(img.Width * 1.4);
                Left = zero;
                Height = img.Height;
            }
            else
            {
                Top = zero;
                Height = (int)(img.Height * 1.4);
                Width = img.Width;
            }

            bmp = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(bmp);

            if (year)
            {
                Graphics gimg = Graphics.FromImage(img);
                // Mirrored strips count from the other end: a today value of 100 becomes 729 - 100
                // = 629.
                int t = form1.today;
                if (opposite == -1)
                {
                    t = 729 - t;
                }
                if (vertical)
                {
                    if (opposite == -1)
                    {
                        // The bar is 3 pixels along the axis and 12 across, at pixel t*2; normal
                        // strips start it one pixel earlier so it centres on t*2, and they use the
                        // opposite edge.
                        gimg.FillRectangle(form1.todayBrush, 28, t * 2, 12, 3);
                    }
                    else
                    {
                        gimg.FillRectangle(form1.todayBrush, 0, t * 2 - 1, 12, 3);
                    }
                }
                else
                {
                    if (opposite == -1)
                    {
                        gimg.FillRectangle(form1.todayBrush, t * 2, 0, 3, 12);
                    }
                    else
                    {
                        gimg.FillRectangle(form1.todayBrush, t * 2 - 1, 28, 3, 12);
                    }
                }
                gimg.Dispose();

            }

            g.DrawImage(img, 0, 0);
            if (vertical)
            {
                // Copies the first 584 rows (or columns) again right after the image, so the strip
                // continues past its end with its own start.
                g.DrawImage(img, 0, img.Height, new Rectangle(0, 0, img.Width, 584), GraphicsUnit.Pixel);
            }
            else
            {
                g.DrawImage(img, img.Width, 0, new Rectangle(0, 0, 584, img.Height), GraphicsUnit.Pixel);
            }
            g.Dispose();
            img.Dispose();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(bmp, 0, 0);
        }

        private void CPanel_MouseDown(object sender, MouseEventArgs e)
        {
            // pressPosition is set before the right-button check, so CalcOffset also reflects
            // where a right click landed.
            form1.pushedPanel = this;
            if (vertical)
            {
                pressPosition = e.Y;
            }
            else
            {
                pressPosition = e.X;
            }
            // Right button? Don't drag
            if (e.Button == MouseButtons.Right) return;
            mouseDown = true;
        }

        private void CPanel_MouseUp(object sender, MouseEventArgs e)
        {
            // UpdateAll runs only after a left-button press; mouseDown is cleared either way.
            if (mouseDown)
            {
                form1.UpdateAll();
            }
            mouseDown = false;
        }

        private void CPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (!mouseDown) return;
            // This local hides the delta field and is measured from the press point, not from the
            // previous move.
            int delta;
            if (vertical)
            {
                delta = e.Y - pressPosition;
                // C#'s remainder keeps the sign, so snapping truncates toward zero: with grid 4,
                // +7 becomes 4 and -7 becomes -4.
                delta -= (delta % grid);
            }
            else
            {
                delta = e.X - pressPosition;
                delta -= (delta % grid);
            }
            if(delta != 0)
            {
                // Integer division by zoom truncates: delta 4 at zoom 2 sends 2, or -2 on a
                // mirrored strip.
                form1.ChangeOffset(opposite * delta / zoom, this);
            }
        }

        public void MoveTo(int offset)
        {
            // diff is kept within (-800, 0] by at most one shift of 730 per call; delta and
            // pressPosition move by the same period so later drags and CalcOffset stay consistent.
            // Delta 0 and offset 10 give diff -720 and delta 730.
            int diff = (opposite * offset - delta);
            if (diff > 0)
            {
                diff -= 730;
                delta += 730;
                pressPosition += 730 * zoom;
            }
            if (diff < -800)
            {
                diff += 730;
                delta -= 730;
                pressPosition -= 730 * zoom;
            }
            // Diff -720 at zoom 2 puts the panel's edge at zero - 1440.
            if (vertical)
            {
                Top = zero + diff * zoom;
            }
            else
            {
                Left = zero + zoom * diff;
            }
        }

        public int CalcOffset()
        {
            if (opposite == 1)
            {
                // Rounds pressPosition/zoom to an even number: zoom 2 and pressPosition 301 give 150,
                // and Math.Round takes halves to the even neighbour. Mirrored strips report 1460
                // minus that, here 1310.
                return (int)(Math.Round(pressPosition / (double)zoom / 2) * 2);
            }
            return 1460 - (int)(Math.Round(pressPosition / (double)zoom / 2) * 2);
        }

        public void JumpTo(int offset)
        {
            // The panel currently being pressed ignores jumps while form1.ignoreJump is set, so a
            // jump does not move it under the pointer.
            if (form1.pushedPanel == this && form1.ignoreJump)
            {
                return;
            }
            // Restoring delta first makes the wrap shift depend only on offset, not on earlier
            // drags.
            delta = originalDelta;
            MoveTo(offset);
        }
    }

}
