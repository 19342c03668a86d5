/*
 * Builds a real Form1 and drives its strips, pictures and month selector by calling their
 * protected On handlers through reflection, so no real mouse is needed. Strip positions are turned
 * back into wheel units using each strip's zero and zoom, and AssertTurned checks that every strip
 * shows the same turn. Drag moves the mouse in steps and rechecks the turn and edge coverage after
 * each one. The tests rely on Strips returning the strips in the order Form1 added them, which is
 * the order Opposite follows.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Wheel.Tests
{
    public class WheelTests
    {
        // Strips in the order Form1 adds them: outer top, right, bottom, left, then the inner ring.
        static readonly int[] Opposite = { 1, 1, -1, -1, 1, 1, -1, -1 };

        /// <summary>
        /// Controls keeps the AddRange order, so index 0 is the outer top year strip and index 5
        /// the inner right plain strip.
        /// </summary>
        static CPanel[] Strips(Form1 form)
        {
            return form.Controls.OfType<CPanel>().ToArray();
        }

        /// <summary>
        /// A strip taller than it is wide slides up and down, so its position is Top; a horizontal
        /// strip slides by Left.
        /// </summary>
        static int Pos(CPanel strip)
        {
            return strip.Height > strip.Width ? strip.Top : strip.Left;
        }

        static int Mod(int a, int b)
        {
            return (a % b + b) % b;
        }

        /// <summary>
        /// The argument must match the named handler's EventArgs type.
        /// </summary>
        static void Raise(Control control, string handler, object args)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new[] { args });
        }

        static Bitmap Painted(Control control)
        {
            Bitmap painted = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(painted))
            {
                Raise(control, "OnPaint", new PaintEventArgs(g, control.ClientRectangle));
            }
            return painted;
        }

        /// <summary>
        /// Puts the pointer 20 px across the strip and along px down its length, so one call serves
        /// horizontal and vertical strips.
        /// </summary>
        static void Mouse(CPanel strip, string handler, MouseButtons button, int along)
        {
            bool vertical = strip.Height > strip.Width;
            Raise(strip, handler, new MouseEventArgs(button, 1, vertical ? 20 : along, vertical ? along : 20, 0));
        }

        // Drags as a mouse that moves on the screen while the strip moves under it, checking after
        // each step that every strip has turned with it and still covers its edge of the window.
        static void Drag(Form1 form, CPanel strip, int distance, int step)
        {
            int start = Pos(strip);
            Mouse(strip, "OnMouseDown", MouseButtons.Left, 20);
            for (int moved = step; moved <= distance; moved += step)
            {
                // The strip has moved under the pointer, so the travel so far is subtracted to get
                // strip-local coordinates: after an 8 px snap, a 13 px move is sent as 20 + 13 - 8
                // = 25.
                Mouse(strip, "OnMouseMove", MouseButtons.Left, 20 + moved - (Pos(strip) - start));
                AssertTurned(Strips(form), Mod(-Pos(Strips(form)[0]), 730));
                foreach (CPanel s in Strips(form))
                {
                    // Each strip must start at or before its zero and reach at least 440 - zero,
                    // so no gap opens at its edge.
                    Assert.True(Pos(s) <= s.zero && Pos(s) + Math.Max(s.Width, s.Height) >= 440 - s.zero);
                }
            }
            Mouse(strip, "OnMouseUp", MouseButtons.Left, 20 + distance);
        }

        // Every strip shows the same turn: units are counted back from the top year strip's
        // start (the reference), where the day is units / 2.
        static void AssertTurned(CPanel[] strips, int units)
        {
            for (int i = 0; i < strips.Length; i++)
            {
                // zero - Pos is taken modulo one turn of pixels (730 * zoom) and divided by zoom;
                // mirrored strips must show the negated turn. For example, the top year strip at
                // Left 8 gives Mod(-8, 730) = 722.
                Assert.Equal(Mod(Opposite[i] * units, 730), Mod(strips[i].zero - Pos(strips[i]), 730 * strips[i].zoom) / strips[i].zoom);
            }
        }

        [Fact]
        public void DraggingAStripTurnsTheWholeWheelInSnappedSteps()
        {
            Form1 form = new Form1();
            CPanel[] strips = Strips(form);
            AssertTurned(strips, 0);
            Drag(form, strips[0], 13, 13);   // year strip: 8 px grid
            AssertTurned(strips, 730 - 8);
            Drag(form, strips[5], 6, 6);     // plain strip: 4 px grid at zoom 2
            // 6 px on the zoom-2 strip snaps to 4 px, which is 2 units, so 8 + 2 = 10 in all.
            AssertTurned(strips, 730 - 10);
            Drag(form, strips[2], 5, 5);     // shorter than the grid
            AssertTurned(strips, 730 - 10);
        }

        [Fact]
        public void DraggingMoreThanATurnKeepsEveryEdgeCovered()
        {
            Form1 form = new Form1();
            Drag(form, Strips(form)[0], 1000, 40);
            Drag(form, Strips(form)[6], 1000, 40);
            // 1000 px on the zoom-1 top strip gives -1000 units; 1000 px on the mirrored zoom-2
            // strip gives 500 with the sign flipped. Steps of 40 fit both grids.
            AssertTurned(Strips(form), Mod(-1000 + 500, 730));
        }

        [Fact]
        public void YearStripsMarkToday()
        {
            Form1 form = new Form1();
            int today = DateTime.Today.DayOfYear - 1;
            // At offset 0, day d on the top strip starts at pixel 2d. The mirrored bottom strip
            // counts from its far end, so day 0 is at x 1459.
            Assert.Equal(form.todayBrush.Color.ToArgb(), Painted(Strips(form)[0]).GetPixel(2 * today, 34).ToArgb());
            Assert.Equal(form.todayBrush.Color.ToArgb(), Painted(Strips(form)[2]).GetPixel(2 * (729 - today) + 1, 5).ToArgb());
        }

        [Theory]
        [InlineData(0, 301, 150)]                     // normal: pixel x is day x / 2
        [InlineData(2, 300, (1460 - 300) / 2 % 365)]  // mirrored: counted from the other end
        public void GoToThisDayBringsTheRightClickedDayToTheReference(int index, int x, int day)
        {
            Form1 form = new Form1();
            CPanel[] strips = Strips(form);
            Drag(form, strips[0], 80, 8);
            Mouse(strips[index], "OnMouseDown", MouseButtons.Right, x);
            Mouse(strips[index], "OnMouseMove", MouseButtons.Right, x + 40);
            Mouse(strips[index], "OnMouseUp", MouseButtons.Right, x + 40);
            AssertTurned(strips, 730 - 80);
            // The day comes from where the right button went down, not where it came up 40 px
            // later: x 301 is day 150, and mirrored x 300 gives 580, which wraps to 215.
            form.cntxtMenu.MenuItems[0].PerformClick();
            AssertTurned(strips, 2 * day);
        }

        [Fact]
        public void PickingAMonthTurnsTheWheelToItsFirstDay()
        {
            Form1 form = new Form1();
            CNumSelect select = form.Controls.OfType<CNumSelect>().Single();
            ContextMenu months = select.ContextMenu;
            bool closedUp = false;
            select.CloseUp += (sender, e) => closedUp = true;
            // A left click drops the list down; once it shows, the user picks 3 and it closes.
            _ = form.Handle;
            months.Popup += (sender, e) => ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.Sleep(100);
                form.BeginInvoke((Action)(() =>
                {
                    months.MenuItems[2].PerformClick();
                    typeof(ContextMenu).GetMethod("Hide", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(months, null);
                }));
            });
            Raise(select, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            // This is checked as soon as the mouse-down returns, so the drop-down must block until
            // the list has closed.
            Assert.True(closedUp);
            Assert.Equal("3", select.MyText);
            AssertTurned(Strips(form), 2 * (new DateTime(DateTime.Today.Year, 3, 1).DayOfYear - 1));
            Drag(form, Strips(form)[0], 8, 8);   // back 4 days, into February
            Assert.Equal("2", select.MyText);
        }

        [Fact]
        public void PicturesShowTheSharedBitmapAndTheLightenedOverlayAcrossDest()
        {
            Form1 form = new Form1();
            CPictureBox[] boxes = form.Controls.OfType<CPictureBox>().ToArray();
            Color shared = form.bmp.GetPixel(0, 0);
            Color overlay = new Bitmap(typeof(Form1).Assembly.GetManifestResourceStream("Wheel.images.overlay.png")).GetPixel(0, 0);
            foreach (int corner in new[] { 0, 124 })
            {
                Assert.Equal(shared.ToArgb(), Painted(boxes[0]).GetPixel(corner, corner).ToArgb());
                Color lightened = Painted(boxes[1]).GetPixel(corner, corner);
                AssertOverlaid(shared.R, overlay.R, overlay.A, lightened.R);
                AssertOverlaid(shared.G, overlay.G, overlay.A, lightened.G);
                AssertOverlaid(shared.B, overlay.B, overlay.A, lightened.B);
            }
        }

        // White at alpha 50, then the overlay at its own alpha, over the shared colour.
        static void AssertOverlaid(int under, int over, int alpha, int actual)
        {
            double white = under + (255 - under) * 50 / 255.0;
            // The overlay is blended over the lightened colour at its own alpha, with 2 levels of
            // slack. For under 0, over 200 and alpha 128 the target is about 125.3, so 124 to 127
            // pass.
            Assert.InRange(actual, white + (over - white) * alpha / 255.0 - 2, white + (over - white) * alpha / 255.0 + 2);
        }
    }
}
