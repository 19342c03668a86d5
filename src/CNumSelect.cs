/*
 * Draws its Text left-aligned beside a small downward triangle and a one-pixel frame, painting
 * everything into an off-screen bitmap and copying that to the screen in one call. A left click
 * opens the attached ContextMenu under the control. Picking one of its items puts that item's text
 * into the control, repaints it and raises CloseUp. The bitmap and arrow points are rebuilt only
 * when the size changes, and the brushes are created lazily on first paint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Wheel
{
	public class CNumSelect : Control
	{
		private Bitmap m_bmp;
		private Graphics m_graphics;
		private SolidBrush m_brushFore;
		private SolidBrush m_brushDisabled;
		private SolidBrush m_brushFrame;
		private Pen m_penFrame;
		private Point[] m_arrowPoints = new Point[3];
		private class Const { public static Size DropArrowSize = new Size(7, 4); }
		public string name;
		public string propName { get { return name; } }

		public event EventHandler CloseUp;

		public CNumSelect()
		{
			this.BackColor = Color.White;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Must run before any drawing, because m_graphics and m_arrowPoints are only set
			// inside it.
			CreateMemoryBitmap();
			CreateGdiObjects();
			m_graphics.Clear(Color.White);
			Size size = m_graphics.MeasureString(Text, Font).ToSize();
			// Centres the text vertically: Height 20 and a text height of 14 give y = 3, with a
			// 4-pixel left margin.
			m_graphics.DrawString(Text, Font, Enabled ? m_brushFore : m_brushDisabled, 4, ((Height - size.Height) / 2));
			m_graphics.FillPolygon(m_brushFrame, m_arrowPoints);
			m_graphics.DrawRectangle(m_penFrame, 0, 0, Width - 1, Height - 1);
			// Every pixel is copied from the bitmap here, which is why OnPaintBackground can skip
			// the usual erase.
			e.Graphics.DrawImage(m_bmp, 0, 0);
		}

		public string MyText
		{
			get { return this.Text; }
			set
			{
				this.Text = value;
				// Refresh repaints at once rather than waiting for a later paint message.
				this.Refresh();
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Point(0, Height) opens the menu just below the control's bottom-left corner.
			if (e.Button == MouseButtons.Left && ContextMenu != null)
				ContextMenu.Show(this, new Point(0, Height));
		}

		protected override void OnContextMenuChanged(EventArgs e)
		{
			base.OnContextMenuChanged(e);
			// Each item's own Click picks it, whatever order the menu reports its click and close in.
			if (ContextMenu != null)
				foreach (MenuItem item in ContextMenu.MenuItems)
					item.Click += Item_Click;
		}

		private void Item_Click(object sender, EventArgs e)
		{
			// Item_Click is hooked only to items already in the menu when it was assigned.
			MyText = ((MenuItem)sender).Text;
			if (CloseUp != null)
				CloseUp(this, EventArgs.Empty);
		}

		private void CreateMemoryBitmap()
		{
			// Check if need re-create Bitmap.
			if (m_bmp == null || m_bmp.Width != this.Width || m_bmp.Height != this.Height)
			{
				if (m_graphics != null)
					m_graphics.Dispose();
				if (m_bmp != null)
					m_bmp.Dispose();
				m_bmp = new Bitmap(Width, Height);
				m_graphics = Graphics.FromImage(m_bmp);
				// Re-calculate drop down arrow points.
				m_arrowPoints[0].X = Width - Const.DropArrowSize.Width - 4;
				m_arrowPoints[0].Y = (Height - Const.DropArrowSize.Height + 1) / 2;
				m_arrowPoints[1].X = m_arrowPoints[0].X + Const.DropArrowSize.Width;
				m_arrowPoints[1].Y = m_arrowPoints[0].Y;
				m_arrowPoints[2].X = m_arrowPoints[0].X + Const.DropArrowSize.Width / 2;
				m_arrowPoints[2].Y = m_arrowPoints[0].Y + Const.DropArrowSize.Height;
			}
		}

		private void CreateGdiObjects()
		{
			if (m_brushFrame == null)
				m_brushFrame = new SolidBrush(SystemColors.WindowFrame);
			if (m_penFrame == null)
				m_penFrame = new Pen(SystemColors.WindowFrame);
			// The fore brush is replaced only when ForeColor has changed; the system-colour
			// brushes are built once.
			if (m_brushFore == null || m_brushFore.Color != ForeColor)
			{
				if (m_brushFore != null)
					m_brushFore.Dispose();
				m_brushFore = new SolidBrush(ForeColor);
			}
			if (m_brushDisabled == null)
				m_brushDisabled = new SolidBrush(SystemColors.GrayText);
		}
	}
}
