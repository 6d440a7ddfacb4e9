using System;
using System.Drawing;
using System.Windows.Forms;

namespace HaltControls
{
	/// <summary>
	/// A ListView that raises ItemHover as the mouse moves over a cell, telling whether the
	/// cell's text is cut off by its column.
	/// </summary>
	public class SmartListView : System.Windows.Forms.ListView
	{
		public delegate void ItemHoverEventHandler(object sender, ItemHoverEventArgs e);

		public event ItemHoverEventHandler ItemHover;

		public class ItemHoverEventArgs : System.EventArgs
		{
			public int Item;
			public int SubItem;
			public bool ItemTextInVisible;

			public ItemHoverEventArgs(int item, int subItem, bool itemTextInVisible)
			{
				this.Item = item;
				this.SubItem = subItem;
				this.ItemTextInVisible = itemTextInVisible;
			}
		}

		public SmartListView()
		{
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			ListViewItem item = this.GetItemAt(e.X, e.Y);
			if (item == null || ItemHover == null)
				return;

			// The column under the mouse, from the left edge of the first column.
			int left = item.Bounds.Left;
			for (int column = 0; column < this.Columns.Count && column < item.SubItems.Count; column++)
			{
				int width = this.Columns[column].Width;
				if (e.X >= left && e.X < left + width)
				{
					Size textSize = TextRenderer.MeasureText(item.SubItems[column].Text, this.Font);
					ItemHover(this, new ItemHoverEventArgs(item.Index, column, textSize.Width > width));
					return;
				}
				left += width;
			}
		}
	}
}
