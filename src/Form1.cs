using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Wheel
{
    /// <summary>
    /// The wheel: a ring of year strips and a ring of plain strips inside it, turned together by
    /// one offset (2 a day, 730 a turn), around the pictures and the month selector.
    /// </summary>
    public class Form1 : Form
    {
        public ContextMenu cntxtMenu = new ContextMenu();
        public int today = DateTime.Today.DayOfYear - 1;
        public SolidBrush todayBrush = new SolidBrush(Color.Red);
        public CPanel pushedPanel;
        public bool ignoreJump;
        public Bitmap bmp = new Bitmap(Resource("picture.png"));
        private CPanel[] panels;
        private CNumSelect numSelect = new CNumSelect();
        // Offset 0 puts every strip where its constructor placed it.
        private int offset;

        public Form1()
        {
            ClientSize = new Size(440, 440);
            cntxtMenu.MenuItems.Add("Go to this day", GoToDay_Click);
            // Top and right strips are normal, bottom and left mirrored, so each ring turns as
            // one; the outer ring is added first to stay in front.
            panels = new CPanel[]
            {
                new CPanel(this, false, true, Resource("year_horizontal.png"), 0, 0, 1, 1),
                new CPanel(this, true, true, Resource("year_vertical.png"), 0, 0, 1, 1) { Left = 400 },
                new CPanel(this, false, true, Resource("year_horizontal.png"), 0, 0, -1, 1) { Top = 400 },
                new CPanel(this, true, true, Resource("year_vertical.png"), 0, 0, -1, 1),
                new CPanel(this, false, false, Resource("plain_horizontal.png"), 40, 0, 1, 2) { Top = 40 },
                new CPanel(this, true, false, Resource("plain_vertical.png"), 40, 0, 1, 2) { Left = 360 },
                new CPanel(this, false, false, Resource("plain_horizontal.png"), 40, 0, -1, 2) { Top = 360 },
                new CPanel(this, true, false, Resource("plain_vertical.png"), 40, 0, -1, 2) { Left = 40 },
            };
            Controls.AddRange(panels);
            Controls.Add(new CPictureBox(this)
            {
                Bounds = new Rectangle(90, 100, 125, 125),
                src = new Rectangle(0, 0, 125, 125),
                dest = new Rectangle(0, 0, 125, 125)
            });
            Controls.Add(new CPictureBox(this, new Bitmap(Resource("overlay.png")))
            {
                Bounds = new Rectangle(225, 100, 125, 125),
                src = new Rectangle(125, 0, 125, 125),
                dest = new Rectangle(0, 0, 125, 125)
            });
            numSelect.Bounds = new Rectangle(190, 250, 60, 21);
            ContextMenu months = new ContextMenu();
            for (int month = 1; month <= 12; month++)
            {
                months.MenuItems.Add(month.ToString());
            }
            numSelect.ContextMenu = months;
            numSelect.CloseUp += NumSelect_CloseUp;
            Controls.Add(numSelect);
            JumpAll(0);
        }

        private static Stream Resource(string name)
        {
            return typeof(Form1).Assembly.GetManifestResourceStream("Wheel.images." + name);
        }

        public void ChangeOffset(int change, CPanel panel)
        {
            offset += change;
            foreach (CPanel p in panels)
            {
                p.MoveTo(offset);
            }
        }

        public void UpdateAll()
        {
            ignoreJump = true;
            JumpAll((offset % 730 + 730) % 730);
            ignoreJump = false;
        }

        private void JumpAll(int offset)
        {
            this.offset = offset;
            foreach (CPanel p in panels)
            {
                p.JumpTo(offset);
            }
            numSelect.MyText = DayAtReference().Month.ToString();
        }

        /// <summary>
        /// The day, in the current year, at the start of the top year strip.
        /// </summary>
        private DateTime DayAtReference()
        {
            return new DateTime(DateTime.Today.Year, 1, 1).AddDays((730 - offset) % 730 / 2);
        }

        private void GoToDay_Click(object sender, EventArgs e)
        {
            JumpAll((730 - pushedPanel.CalcOffset() % 730) % 730);
        }

        private void NumSelect_CloseUp(object sender, EventArgs e)
        {
            int day = new DateTime(DateTime.Today.Year, int.Parse(numSelect.MyText), 1).DayOfYear - 1;
            JumpAll((730 - 2 * day) % 730);
        }
    }
}
