/*
 * Menu item that carries a URL, a description and a file name alongside its displayed text.
 */
using System.Windows.Forms;

namespace HaltControls
{
	/// <summary>
	/// Summary description for SitesGroupMenuItem.
	/// </summary>
	public class SitesGroupMenuItem:MenuItem
	{
		public string url=null;
		public string description=null;
		public string filename=null;

		public SitesGroupMenuItem(string text,string url,string description,string filename)
		{
			this.Text=text;
			this.url=url;
			this.description=description;
			this.filename=filename;

			
		}
	}
}
