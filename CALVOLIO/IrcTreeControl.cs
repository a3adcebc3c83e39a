/*
 * Hosts the channel tree inside a TabPageHost and routes clicks, keys and the context menu back to
 * the shared client context. Each tree node's Tag carries that entry's ClientContext. A left
 * click, through AfterSelect or MouseUp, stores the entry's host in pendingHost and starts
 * flashTimer, and the timer's next tick focuses that host and stops the timer. A mouse-down caches
 * the node under the pointer, and the menu popup later reads that node to pick a menu section. The
 * /close, /free and /dock commands are sent only while this control's own context is a server and
 * is attached.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using static CALVOLIO.IrcControl;

namespace CALVOLIO
{
	/// <summary>
	/// The tree that is displayed at the left-side of the chat window
	/// </summary>
	internal class IrcTreeControl : UserControl
	{
		internal TreeView ChannelTree;
		/// <summary>
		/// Filled on each popup by treeMenu_Popup from the menu section chosen for the clicked
		/// node.
		/// </summary>
		private ContextMenu treeMenu;
		
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Ticks every 50 ms while enabled; it is created inside components, so disposing
		/// components also stops and frees it.
		/// </summary>
		private Timer flashTimer;
		// doesnt need to be disposed
		private ClientContext context;
		// right-click cache
		private TreeNode clickedNode;

		// now holds the data window we gotta un-dock so we can make it active
		private TabPageHost pendingHost;
		
		// represents the user control
		public TabPageHost HostDock;

		/// <summary>
		/// Applies the "Tree" font plus the fill and text colours from the configuration, then
		/// wraps the control in a TabPageHost tagged with the context, so the host's close, image
		/// and deactivate events reach this control.
		/// </summary>
		public IrcTreeControl(ClientContext ctx)
		{
			InitializeComponent();
			this.context = ctx;
			this.ChannelTree.ImageList = ctx.Irc.ToolImages;
			ctx.Irc.Config.ApplyFont(this.ChannelTree, "Tree");
			ctx.Irc.Config.ApplyColor(this.ChannelTree, "TreeFill");
			ctx.Irc.Config.ApplyColor(this.ChannelTree, "TreeText");
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(ClientContext.GetNodeKey), 12, 21, 22, "Tree", "Tree", this);
			this.HostDock.Tag = ctx;
			this.HostDock.CloseRequested += new EventHandler(this.CloseWindow);
			this.HostDock.ImageIndexChanged += new EventHandler(this.UpdateTabImage);
			this.HostDock.Deactivated += new EventHandler(this.HandleActivate);
		}

		/// <summary>
		/// The host is disposed and cleared whether or not disposing is true, and UpdateTabImage
		/// checks HostDock for null before use.
		/// </summary>
		protected override void Dispose( bool disposing  )
		{
			if (HostDock != null)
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
			this.components = new System.ComponentModel.Container();
			this.ChannelTree = new System.Windows.Forms.TreeView();
			this.treeMenu = new System.Windows.Forms.ContextMenu();
			this.flashTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// tv_tree
			// 
			this.ChannelTree.BackColor = System.Drawing.Color.White;
			this.ChannelTree.ContextMenu = this.treeMenu;
			this.ChannelTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ChannelTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ChannelTree.ForeColor = System.Drawing.Color.Black;
			this.ChannelTree.FullRowSelect = true;
			this.ChannelTree.HideSelection = false;
			this.ChannelTree.ImageIndex = -1;
			this.ChannelTree.Indent = 15;
			this.ChannelTree.Location = new System.Drawing.Point(0, 0);
			this.ChannelTree.Name = "tv_tree";
			this.ChannelTree.SelectedImageIndex = -1;
			this.ChannelTree.Size = new System.Drawing.Size(264, 240);
			this.ChannelTree.TabIndex = 0;
			this.ChannelTree.TabStop = false;
			this.ChannelTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelTree_KeyDown);
			this.ChannelTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ChannelTree_MouseDown);
			this.ChannelTree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ChannelTree_KeyPress);
			this.ChannelTree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ChannelTree_MouseUp);
			this.ChannelTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ChannelTree_AfterSelect);
			// 
			// treeMenu
			// 
			this.treeMenu.Popup += new System.EventHandler(this.treeMenu_Popup);
			// 
			// tmr_flash
			// 
			this.flashTimer.Interval = 50;
			this.flashTimer.Tick += new System.EventHandler(this.flashTimer_Tick);
			// 
			// IRCTree
			// 
			this.Controls.Add(this.ChannelTree);
			this.Name = "IRCTree";
			this.Size = new System.Drawing.Size(264, 240);
			this.Enter += new System.EventHandler(this.OnControlEnter);
			this.ResumeLayout(false);
		}
		
		// forces the input focus to the tree
		/// <summary>
		/// Gives focus to the tree
		/// </summary>
		public void FocusTree()
		{
			this.ChannelTree.Focus();
		}
		
		private void HandleActivate(object sender, System.EventArgs e)
		{
		}
		
		private void OnControlEnter(object sender, System.EventArgs e)
		{
			this.FocusTree();
		}
		
		/// <summary>
		/// Reached from the host's CloseRequested event and from Ctrl+F4 with null arguments, so
		/// sender and e are not read.
		/// </summary>
		private void CloseWindow(object sender, System.EventArgs e)
		{
			// either called from menu or from Ctrl+F4
			
			if(this.context.IsServer)
			{
				if(this.context.IsAttached())
				{
					this.context.Irc.SendCommand(this.context, "/close");
				}				
			}
			
		}
		
		/// <summary>
		/// Only selections made by mouse act here; server nodes are skipped, so selecting one just
		/// highlights it.
		/// </summary>
		private void ChannelTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(e.Action == System.Windows.Forms.TreeViewAction.ByMouse)
			{
				// only on click
				ClientContext nodeContext;
				nodeContext = (ClientContext)e.Node.Tag;
				if(nodeContext != null)
				{
					if(!nodeContext.IsServer)
					{
						// The focus change waits for the next timer tick, and another click before
						// that tick replaces the pending host.
						pendingHost = nodeContext.GetControl();
						
						// start the flash timer, it is up to the timer tick handler to
						// stop the timer
						this.flashTimer.Enabled = true;
					}
				}
			}
			
		}
		
		/// <summary>
		/// The clicked node's context kind picks the section name; the kinds are tested in the
		/// order shown and the first true one wins. With no cached node, no tag, or none of the
		/// listed kinds, the name stays "Tree" and the menu is filled for this control's own
		/// context. Only the first section whose name matches, ignoring case, is used.
		/// </summary>
		private void treeMenu_Popup(object sender, System.EventArgs e)
		{
			if(sender.Equals(this.treeMenu))
			{
				if(this.context.IsServer)
				{
					if(this.context.IsAttached())
					{
						// catch-all
						string menuName;
						menuName = "Tree";
						
						ClientContext target = null;
						
						// determine which childclass we have
						if(this.clickedNode != null)
						{
							target = (ClientContext)this.clickedNode.Tag;
							if(target != null)
							{
								// type
								if(target.IsPanel)
								{
									menuName = "Notify";
								}
								else if(target.IsStatus)
								{
									menuName = "Ignore";
								}
								else if(target.IsSession)
								{
									menuName = "Status";
								}
								else if(target.IsChannel)
								{
									menuName = "Channel";
								}
								else if(target.IsUser)
								{
									menuName = "Query";
								}
								else if(target.IsQuery)
								{
									menuName = "ChannelList";
								}
								else if(target.IsItem)
								{
									menuName = "LinkList";
								}
								else if(target.IsGroup)
								{
									menuName = "Chat";
								}
								else if(target.IsList)
								{
									menuName = "UserWindow";
								}
								else if(target.IsLog)
								{
									menuName = "Transfers";
								}
								else if(target.IsOptions)
								{
									menuName = "Raw";
								}
								else if(target.IsDialog)
								{
									menuName = "Events";
								}
								else if(target.IsScript)
								{
									menuName = "URL";
								}
								else
								{
									target = null;
								}
							}
						}
						
						foreach(MenuSection section in this.context.Irc.MenuServers)
						{
							if(String.Compare(section.SectionName, menuName, true) == 0)
							{
								section.FillMenu(target != null ? target : this.context, this.treeMenu);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The side buttons step through the host's pages; any other button, including the right
		/// button that opens the menu, refreshes clickedNode, which is null when the pointer is
		/// over empty space.
		/// </summary>
		private void ChannelTree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// mouse down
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
			else
			{			
				// Cache the node for the context-menu popup event
				if(sender.Equals(this.ChannelTree))
				{
					this.clickedNode = this.ChannelTree.GetNodeAt(e.X, e.Y);
				}
			}
		}

		/// <summary>
		/// Escape sends /free when NeedsDetach reports true and /dock otherwise, and is marked
		/// handled only when a command was sent. Ctrl+F4 without Shift or Alt is always consumed,
		/// even when CloseWindow sends nothing.
		/// </summary>
		private void ChannelTree_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				// free/dock active window
				
				// only if the window is open
				if(this.context.IsServer)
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
		}
		
		private void ChannelTree_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// silences the NING
			if(e.KeyChar == '\x001B')
			{
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Repeats the AfterSelect path for left releases over the cached node, so clicking a node
		/// that is already selected, which raises no AfterSelect, still brings its window forward.
		/// </summary>
		private void ChannelTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// needs to be done here for some reason
			if(sender.Equals(this.ChannelTree))
			{
				if(e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					if(this.clickedNode != null)
					{
						ClientContext nodeContext;
						nodeContext = (ClientContext)this.clickedNode.Tag;
						if(nodeContext != null)
						{
							if(!nodeContext.IsServer)
							{
								this.pendingHost = nodeContext.GetControl();								
								
								// start the flash timer, it is up to the timer tick handler to
								// stop the timer
								this.flashTimer.Enabled = true;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Copies the tab's image index onto the server's tree node, setting SelectedImageIndex as
		/// well so the icon stays the same when the node is selected. The node text turns red (212,
		/// 0, 0) while the tab shows the focused image; otherwise ForeColor goes back to
		/// Color.Empty so the TreeView's own colour applies.
		/// </summary>
		private void UpdateTabImage(object sender, System.EventArgs e)
		{
			// Set image on data window tab
			if(this.context.IsServer)
			{
				if(this.context.IsAttached())
				{
					if(this.HostDock != null)
					{
						if(this.HostDock.GetHostPage() != null)
						{
							if(this.context.Server.TempNode != null)
							{
								this.context.Server.TempNode.ImageIndex = this.context.Server.TempNode.SelectedImageIndex = this.HostDock.GetHostPage().ImageIndex;
								if(this.HostDock.GetHostPage().ImageIndex == this.HostDock.GetFocusedImageIndex())
								{
									this.context.Server.TempNode.ForeColor = Color.FromArgb(212, 0, 0);
								}
								else
								{
									if(this.context.Server.TempNode.ForeColor != Color.Empty)
									{
										this.context.Server.TempNode.ForeColor = Color.Empty;
									}
								}
							}
						}
					}
				}
			}
		}
		
		// called at flash event
		private void flashTimer_Tick(object sender, System.EventArgs e)
		{
			// The timer disables itself only after it has had a host to focus.
			if (pendingHost != null)
			{
				pendingHost.FocusHostForm();
				pendingHost = null;
				flashTimer.Enabled = false;
			}
		}
		
	}
}
