/*
 * Shows collected URLs in a three-column list (Date, From, URL) inside a TabPageHost and turns
 * user actions into commands on the shared context. Double-click, Delete, column clicks, Ctrl+F,
 * Ctrl+G, Escape and the popup menu act only while the context reports IsScript and is attached.
 * Double-click and Delete read each row's URL from sub-item 2. Resizing stretches the URL column
 * over the leftover width, and deactivating the host selects the matching tree node.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using static CALVOLIO.IrcControl;

namespace CALVOLIO
{
	/// <summary>
	/// The window which lists the collected URLs
	/// </summary>
	internal class IrcUrlListControl : UserControl
	{
		/// <summary>
		/// Code here reads the URL as SubItems[2], so each row's third sub-item must hold the URL.
		/// </summary>
		internal System.Windows.Forms.ListView UrlListView;
		internal System.Windows.Forms.ColumnHeader DateColumn;
		internal System.Windows.Forms.ColumnHeader FromColumn;
		internal System.Windows.Forms.ColumnHeader UrlColumn;
		private System.Windows.Forms.ContextMenu urlMenu;
		
		private ClientContext context;
		
		private System.ComponentModel.Container components;

		// represents the user control
		public TabPageHost HostDock;

		/// <summary>
		/// Applies font and colours from the "URL" configuration entries, then builds a host tagged
		/// with the context. The host's close, image and deactivate events are routed to this
		/// control's handlers.
		/// </summary>
		public IrcUrlListControl(ClientContext ctx)
		{
			InitializeComponent();
			this.context = ctx;
			ctx.Irc.Config.ApplyFont(this.UrlListView, "URL");
			ctx.Irc.Config.ApplyColor(this.UrlListView, "URLFill");
			ctx.Irc.Config.ApplyColor(this.UrlListView, "URLText");
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(ClientContext.GetNodeKey), 17, 21, 22, "URL", "URL", this);
			this.HostDock.Tag = ctx;
			this.HostDock.CloseRequested += new EventHandler(this.CloseWindow);
			this.HostDock.ImageIndexChanged += new EventHandler(this.UpdateTabImage);
			this.HostDock.Deactivated += new EventHandler(this.SelectTreeNode);
		}

		/// <summary>
		/// The host is disposed and cleared whether or not disposing is true; components is
		/// disposed only on an explicit Dispose.
		/// </summary>
		protected override void Dispose( bool disposing  )
		{
			// Control Dispose
			if(HostDock != null)
			{
				HostDock.Dispose();
				HostDock = null;
			}
			
			this.Tag = null;
			
			if(disposing && components != null)
			{
				components.Dispose();
			}
			
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.UrlListView = new System.Windows.Forms.ListView();
			this.DateColumn = new System.Windows.Forms.ColumnHeader();
			this.FromColumn = new System.Windows.Forms.ColumnHeader();
			this.UrlColumn = new System.Windows.Forms.ColumnHeader();
			this.urlMenu = new System.Windows.Forms.ContextMenu();
			this.SuspendLayout();
			// 
			// lv_url_list
			// 
			this.UrlListView.AllowColumnReorder = true;
			this.UrlListView.BackColor = System.Drawing.Color.White;
			this.UrlListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																				this.DateColumn,
																				this.FromColumn,
																				this.UrlColumn});
			this.UrlListView.ContextMenu = this.urlMenu;
			this.UrlListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.UrlListView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.UrlListView.ForeColor = System.Drawing.Color.Black;
			this.UrlListView.FullRowSelect = true;
			this.UrlListView.Location = new System.Drawing.Point(0, 0);
			this.UrlListView.Name = "lv_urllist";
			this.UrlListView.Size = new System.Drawing.Size(520, 150);
			this.UrlListView.TabIndex = 0;
			this.UrlListView.TabStop = false;
			this.UrlListView.View = System.Windows.Forms.View.Details;
			this.UrlListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UrlListView_KeyDown);
			this.UrlListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UrlListView_MouseDown);
			this.UrlListView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.UrlListView_KeyPress);
			this.UrlListView.DoubleClick += new System.EventHandler(this.UrlListView_DoubleClick);
			this.UrlListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.UrlListView_ColumnClick);
			// 
			// ch_date
			// 
			this.DateColumn.Text = "Date";
			this.DateColumn.Width = 120;
			// 
			// ch_from
			// 
			this.FromColumn.Text = "From";
			this.FromColumn.Width = 130;
			// 
			// ch_url
			// 
			this.UrlColumn.Text = "URL";
			this.UrlColumn.Width = 250;
			// 
			// urlMenu
			// 
			this.urlMenu.Popup += new System.EventHandler(this.urlMenu_Popup);
			// 
			// IRCURLList
			// 
			this.Controls.Add(this.UrlListView);
			this.Name = "IRCURLList";
			this.Size = new System.Drawing.Size(520, 150);
			this.Resize += new System.EventHandler(this.OnControlResize);
			this.Enter += new System.EventHandler(this.OnControlEnter);
			this.ResumeLayout(false);
		}
		
		// forces the input focus to the list
		/// <summary>
		/// Gives focus to the url list
		/// </summary>
		public void FocusList()
		{
			this.UrlListView.Focus();
		}

		
		/// <summary>
		/// Runs on the host's Deactivated event. It hands Script.treeNode to the main tree window's
		/// SelectNode, and does nothing while that window is null.
		/// </summary>
		private void SelectTreeNode(object sender, System.EventArgs e)
		{
			// select the matching node in the tree
			
			// only needs to happen when the URLList is in focus
			
			if(this.context.IsScript)
			{
				if(this.context.IsAttached())
				{
					if(this.context.Irc.treeWindow != null)
					{
						// do the search!
						context.Irc.treeWindow.SelectNode(this.context.Script.treeNode);
					}
				}
			}
		}
		
		private void OnControlEnter(object sender, System.EventArgs e)
		{
			// set focus
			this.FocusList();
		}
		
		/// <summary>
		/// Reached from the host's CloseRequested event and from Ctrl+F4 with null arguments.
		/// </summary>
		private void CloseWindow(object sender, System.EventArgs e)
		{
			// either called from menu or from Ctrl+F4
			
			if(this.context.IsScript)
			{
				if(this.context.IsAttached())
				{
					this.context.Irc.SendCommand(this.context, "/close");
				}				
			}
			
		}
		
		/// <summary>
		/// Runs the command stored under the "URL" option, passing a CommandLine made of "- "
		/// followed by the row's URL text. When the option is missing, nothing is sent. The line is
		/// cleared after SendMessage returns.
		/// </summary>
		private void UrlListView_DoubleClick(object sender, System.EventArgs e)
		{
			// check that this is only 1 item selected
			// if there are multiple items, this event should never get fired
			if(this.UrlListView.SelectedItems.Count == 1)
			{
				if(this.context.IsScript)
				{
					if(this.context.IsAttached())
					{
						string command;
						command = this.context.Irc.Config.GetOptionValue("URL");
						if(command != null)
						{
							CommandLine line;
							line = new CommandLine("- " + this.UrlListView.SelectedItems[0].SubItems[2].Text, false, 0);
							this.context.Irc.SendMessage(line, this.context, command);
							line.Clear();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Fills the menu from the first section named "URL", ignoring case; when no section
		/// matches, nothing is added here.
		/// </summary>
		private void urlMenu_Popup(object sender, System.EventArgs e)
		{
			if(sender.Equals(this.urlMenu))
			{
				if(this.context.IsScript)
				{
					if(this.context.IsAttached())
					{
						foreach(MenuSection section in this.context.Irc.MenuServers)
						{
							if(string.Compare(section.SectionName, "URL", true) == 0)
							{
								section.FillMenu(this.context, this.urlMenu);
								break;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Ctrl+F queues a find prompt whose two commands differ only by the -r flag, and Ctrl+G
		/// repeats /find with no text. Escape floats or docks the window the same way as in the
		/// tree. Delete sends one /url -r command naming every selected URL, each followed by a
		/// space, so rows A and B give "/url -r A B " with a trailing space.
		/// </summary>
		private void UrlListView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.F && e.Control)
			{
				if(this.context.IsScript)
				{
					if(this.context.IsAttached())
					{
						// find dialog
						CALVOLIO.IrcControl.DialogQueue.Enqueue(
							this.context, 
							"Enter Text", 
							"",
							"Cancel",
							"Up",
							"Down",
							null,
							"/find -r $!",
							"/find $!"
							);
						e.Handled = true;
					}
				}
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.G && e.Control)
			{
				if(this.context.IsScript)
				{
					if(this.context.IsAttached())
					{
						// search last again
						this.context.Irc.SendCommand(this.context, "/find");
						e.Handled = true;
					}
				}
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				// free/dock active window
				
				// only if the window is open
				if(this.context.IsScript)
				{
					if(this.context.IsAttached())
					{
						// if it has imbedded window, float it, otherwise dock it
						
						if(this.HostDock.NeedsDetach())
						{
							this.context.Irc.SendCommand(this.context, "/free");
						}
						else
						{
							this.context.Irc.SendCommand(this.context, "/dock");
						}
						
						e.Handled = true;
					}
				}
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.F4 && e.Control && e.Shift == false && e.Alt == false)
			{
				// Ctrl+F4
				e.Handled = true;
				this.CloseWindow(null, null);
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.Delete)
			{
				if(this.context.IsScript)
				{
					if(this.context.IsAttached())
					{
						if(this.UrlListView.SelectedItems.Count > 0)
						{
							System.Text.StringBuilder urls = new System.Text.StringBuilder();
							foreach(System.Windows.Forms.ListViewItem item in this.UrlListView.SelectedItems)
							{
								urls.Append(item.SubItems[2].Text);
								urls.Append(' ');
							}
							// removes the URLs
							this.context.Irc.SendCommand(this.context, "/url -r " + urls.ToString());
							e.Handled = true;
						}
					}
				}
			}
		}

		private void UrlListView_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// silences the NING
			if(e.KeyChar == '\x001B')
			{
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Example: Width 520 with From 130 and Date 120 gives 520 - 130 - 120 - 4 - 20 = 246, so
		/// the URL column becomes 246. At Width 350 the result is 76, which is below 120, so the
		/// column keeps whatever width it last had.
		/// </summary>
		private void OnControlResize(object sender, System.EventArgs e)
		{
			// resizes the URL column to fill the window, down to a predefined minimum
			
			int width;
			width = this.Width - this.FromColumn.Width - this.DateColumn.Width - 4 - 20;
			if(width >= 120)
			{
				if(this.UrlColumn.Width != width)
				{
					this.UrlColumn.Width = width;
				}
			}
		}

		/// <summary>
		/// Compares header objects rather than relying on the index, then asks context.Script to
		/// sort by 1, 2 or 3 for Date, From and URL.
		/// </summary>
		private void UrlListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			if(this.context.IsScript)
			{
				if(this.context.IsAttached())
				{
					// do the sorting
					if(this.UrlListView.Columns[e.Column].Equals(this.DateColumn))
					{
						// date
						this.context.Script.SortBy(1);
					}
					else if(this.UrlListView.Columns[e.Column].Equals(this.FromColumn))
					{
						// from
						this.context.Script.SortBy(2);
					}
					else if(this.UrlListView.Columns[e.Column].Equals(this.UrlColumn))
					{
						// url
						this.context.Script.SortBy(3);
					}
				}
			}
		}
		
		/// <summary>
		/// The script's tree node mirrors the tab image, also as its selected image, and turns red
		/// (212, 0, 0) only while the tab shows the focused image index; any other case resets
		/// ForeColor to Color.Empty.
		/// </summary>
		private void UpdateTabImage(object sender, System.EventArgs e)
		{
			// Set image on data window tab
			if(this.context.IsScript)
			{
				if(this.context.IsAttached())
				{
					if(this.HostDock != null)
					{
						if(this.HostDock.GetHostPage() != null)
						{
							if(this.context.Script.treeNode != null)
							{
								this.context.Script.treeNode.ImageIndex = this.context.Script.treeNode.SelectedImageIndex = this.HostDock.GetHostPage().ImageIndex;
								if(this.HostDock.GetHostPage().ImageIndex == this.HostDock.GetFocusedImageIndex())
								{
									this.context.Script.treeNode.ForeColor = Color.FromArgb(212, 0, 0);
								}
								else
								{
									if(this.context.Script.treeNode.ForeColor != Color.Empty)
									{
										this.context.Script.treeNode.ForeColor = Color.Empty;
									}
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Only the side buttons act here; other buttons fall through to the list's default
		/// handling.
		/// </summary>
		private void UrlListView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// goto next/previous RTF cand.
			if(e.Button == System.Windows.Forms.MouseButtons.XButton1)
			{
				// backwards
				this.HostDock.SelectPrevious();
			}
			else if(e.Button == System.Windows.Forms.MouseButtons.XButton2)
			{
				// forwards
				this.HostDock.SelectNext();
			}
		}

	}
}
