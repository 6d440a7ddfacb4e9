/*
 * Site is a list-view row for one URL that also links to further sites through nextSite, forming a
 * singly linked chain. Refreshing, IP resolution and writing each walk recursively from a site
 * down the rest of the chain. A site may carry a pending replacement in changeToSite, with the
 * date it takes effect. Its row colours show whether that pending change is a delete (cid of -1)
 * or an edit. The two EventArgs classes hand the site to handlers of its two events, which are
 * raised only when a handler is attached.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using ZenvaNex;

namespace HaltControls
{
	public class SiteURLResolvedArgs : System.EventArgs
	{
		public Site site=null;
		public SiteURLResolvedArgs(Site s)
		{
			this.site=s;
		}
	}

	public class SiteInitCompleteArgs : System.EventArgs
	{
		public Site site=null;
		public SiteInitCompleteArgs(Site s)
		{
			this.site=s;
		}
	}
	
    public class Site : ListViewItem
	{
		public delegate void SiteURLResolvedHandler(SiteURLResolvedArgs e);
		public delegate void InitializationCompleteHandler(SiteInitCompleteArgs e);

		public event SiteURLResolvedHandler URLResolvedEvent=null;
		public string url="";  //Site's url
		public long cid=0;
		public Category category=null;
		public long sid=0;
		public BannedIPs bannedIPs=null;  //Banned IP addresses for this site
		public Site changeToSite=null;
		/// <summary>
		/// MaxValue means no change is scheduled; removeChangeToSite restores it.
		/// </summary>
		public DateTime changeToSiteDate=System.DateTime.MaxValue;   //Date when changes will take place
		public bool nextSiteSpecified=false;
		public Site nextSite=null;

		public event InitializationCompleteHandler InitializationCompleteEvent=null;

		/// <summary>
		/// site becomes the next link of the chain. The row text and colours are built straight
		/// away.
		/// </summary>
		public Site(string url,long cid,long sid,Site site)
		{
			this.url=url;
			this.cid=cid;
			this.sid=sid;
			this.URLResolvedEvent=null;
			this.InitializationCompleteEvent=null;
			if(site!=null)
				this.nextSiteSpecified=true;
			this.nextSite=site;
			this.refreshSubitems();
		}
		
		public Site()
		{
		}

		public void OnURLResolved()
		{
			if(this.URLResolvedEvent!=null)
				this.URLResolvedEvent(new SiteURLResolvedArgs(this));
		}

		public void OnInitializationComplete()
		{
			if(this.InitializationCompleteEvent!=null)
				this.InitializationCompleteEvent(new SiteInitCompleteArgs(this));
		}
		
		/// <summary>
		/// Writes url, sid and cid. Then comes a flag and the pending change as url, cid, sid and
		/// date ticks, with cid before sid here. Then a flag and the banned IPs, and finally
		/// nextSiteSpecified followed by the next site's own record. A reader must follow this
		/// exact order. The return value is that of the last site in the chain.
		/// </summary>
		public bool writeSite(BinaryWriter  file)
		{
			try
			{
				file.Write(this.url);
				file.Write(this.sid);
				file.Write(this.cid);
				
				if(this.changeToSite!=null)
				{
					file.Write(true);
					file.Write(this.changeToSite.url);
					file.Write(this.changeToSite.cid);
					file.Write(this.changeToSite.sid);
					file.Write(this.changeToSiteDate.Ticks);
				}
				else
				{
					file.Write(false);
				}
				
				if(this.bannedIPs!= null)
				{
					file.Write(true);
					this.bannedIPs.writeIPsToFile(file);
				}
				else
				{
					file.Write(false);
				}
				file.Write(this.nextSiteSpecified);
				if((this.nextSiteSpecified==true)&&(this.nextSite!=null))
					return this.nextSite.writeSite(file);
				return true;
			}
			catch(Exception excp)
			{
				SWControls.writeToLogFile(excp.ToString());
				return false;
			}
		}
		
		
		public void setChangeToSite(Site s,DateTime dt)
		{
			this.changeToSite=s;
			this.changeToSiteDate=dt;
			this.refreshSubitems();
		}

		public void removeChangeToSite()
		{
			this.changeToSite=null;
			this.changeToSiteDate=DateTime.MaxValue;
			this.refreshSubitems();
		}
		
		public Site getNextSite()
		{
			return this.nextSite;
		}

		public void setNextSite(Site site)
		{
			if(site!=null)
			{
				this.nextSite=site;
				this.nextSiteSpecified=true;
			}
			else
			{
				this.nextSite=null;
				this.nextSiteSpecified=false;
			}
		}

		/// <summary>
		/// Rebuilds the row. Colours start as the defaults, become the scheduled-delete pair when
		/// the pending change has cid -1, or the scheduled-change pair for any other pending
		/// change. The category name, if any, becomes the only subitem. The rest of the chain is
		/// refreshed the same way.
		/// </summary>
		public void refreshSubitems()
		{
			this.SubItems.Clear();
			this.UseItemStyleForSubItems=false;
			Color backColor=SWControls.siteDefaultBackColor;
			Color foreColor=SWControls.siteDefaultForeColor;
			Font font=Control.DefaultFont;

			if(this.changeToSite!=null)
			{
				if(this.changeToSite.cid==-1)
				{
					backColor=SWControls.siteScheduledDeleteBackColor;
					foreColor=SWControls.siteScheduledDeleteForeColor;
				}
				else
				{
					backColor=SWControls.siteScheduledChangeBackColor;
					foreColor=SWControls.siteScheduledChangeForeColor;
				}
			}


			this.BackColor=backColor;
			this.ForeColor=foreColor;
			this.Font=font;
			this.Text=this.url;
			if(category!=null)
				this.SubItems.Add(this.category.name,foreColor,backColor,font);
			if(this.nextSite!=null)
				this.nextSite.refreshSubitems();
		}

		/// <summary>
		/// The first call creates the banned-IP set for this URL; later calls re-resolve the
		/// existing set. The same filter and host list are passed down the chain.
		/// </summary>
		public void resolveIP(ZenvaNex.SWFC fltCont,IPAddress [] hosts)
		{
			if(this.bannedIPs==null)
			{
				this.bannedIPs=new BannedIPs(this.url,fltCont,hosts,this);
			}
			else
				this.bannedIPs.doResolve(fltCont,hosts);
			if(this.nextSite!=null)
				this.nextSite.resolveIP(fltCont,hosts);
		}
	}
}
