/*
 * A Windows Forms busy indicator. The constructor starts a 50 ms timer, and each tick moves a
 * block 8 pixels right and repaints. OnPaint draws the block at that position inside a one-pixel
 * border. The control owns the timer, so stop() and Dispose both release it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SWSharedLib
{
	/// <summary>
	/// Busy bar: a block runs from left to right on its own timer until stop() is called.
	/// </summary>
	public class SWProgressBar : System.Windows.Forms.Control
	{
		private const int BLOCK_WIDTH = 60;
		private const int STEP = 8;

		private System.Windows.Forms.Timer timer = null;
		private int position = 0;

		public SWProgressBar()
		{
			// Repaints the whole control on resize so the border follows the new size.
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.timer = new System.Windows.Forms.Timer();
			this.timer.Interval = 50;
			this.timer.Tick += new EventHandler(this.timer_Tick);
			this.timer.Start();
		}

		protected override Size DefaultSize
		{
			get { return new Size(384, 23); }
		}

		public void stop()
		{
			if (timer != null)
			{
				timer.Stop();
				timer.Dispose();
				// Clearing the field makes a second stop(), such as the one from Dispose, do
				// nothing.
				timer = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				stop();
			base.Dispose(disposing);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			position += STEP;
			// Restarting at -BLOCK_WIDTH lets the block slide in again from beyond the left edge.
			// On the default 384-wide bar, position 384 is kept, and the next step to 392 wraps to
			// -60.
			if (position > this.Width)
				position = -BLOCK_WIDTH;
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			graphics.Clear(SystemColors.Control);
			graphics.FillRectangle(SystemBrushes.Highlight, position, 2, BLOCK_WIDTH, this.Height - 4);
			graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, this.Width - 1, this.Height - 1);
		}
	}
}
