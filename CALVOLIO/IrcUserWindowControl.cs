/*
 * Shows either the raw log (context IsOptions) or a user window (context IsList) in a
 * ScrollableRichTextBox hosted by a TabPageHost. That kind chooses the style names, title, image,
 * menu section and double-click command. Wheel and key scrolling move in steps of the box's scroll
 * value through ScrollTo. Releasing the mouse copies any left-button selection and then collapses
 * the selection to the end of the text. Host events close the window, mirror the tab image onto
 * the kind's tree node, and select that node on deactivation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using static CALVOLIO.IrcControl;

namespace CALVOLIO
{
	/// <summary>
	/// The window which displays either the users window (whois) or the raw socket logs
	/// </summary>
	internal class IrcUserWindowControl : UserControl
	{
		/// <summary>
		/// Scrolling code reads GetScrollValue and passes an adjusted value to ScrollTo, so each
		/// step here is one unit of that value.
		/// </summary>
		internal ScrollableRichTextBox DataView;
		
		private ClientContext context;
		
		private System.Windows.Forms.ContextMenu popupMenu;
		
		private System.ComponentModel.Container components;

		// represents the user control
		public TabPageHost HostDock;

		/// <summary>
		/// The raw window (IsOptions) and a user window (IsList) share this view; the title, image
		/// and style names follow the kind.
		/// </summary>
		public IrcUserWindowControl(ClientContext ctx)
		{
			InitializeComponent();
			this.context = ctx;
			string name = ctx.IsOptions ? "Raw" : "UserWindow";
			// Any context that is not IsOptions is treated as a user window, so it must have List
			// set for the title lookup.
			string title = ctx.IsOptions ? "Raw" : ctx.List.Target;
			ctx.Irc.Config.ApplyFont(this.DataView, name);
			// Only the fill colour comes from configuration; unlike the other views, no text
			// colour entry is applied.
			ctx.Irc.Config.ApplyColor(this.DataView, name + "Fill");
			this.HostDock = new TabPageHost(new TabPageHost.ImageIndexSelector(ClientContext.GetNodeKey), ctx.IsOptions ? RawImageIndex : 6, 21, 22, title, title, this);
			this.HostDock.Tag = ctx;
			this.HostDock.CloseRequested += new EventHandler(this.CloseWindow);
			this.HostDock.ImageIndexChanged += new EventHandler(this.UpdateTabImage);
			this.HostDock.Deactivated += new EventHandler(this.SelectTreeNode);
		}

		/// <summary>
		/// The host is disposed and cleared whether or not disposing is true, and UpdateTabImage
		/// checks HostDock for null before use.
		/// </summary>
		protected override void Dispose( bool disposing  )
		{
			// Control Dispose
			if(this.HostDock != null)
			{
				this.HostDock.Dispose();
				this.HostDock = null;
			}
			
			this.Tag = null;
			
			if(disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.DataView = new ScrollableRichTextBox();
			this.popupMenu = new System.Windows.Forms.ContextMenu();
			this.SuspendLayout();
			// 
			// jrb_data
			// 
			this.DataView.ContextMenu = this.popupMenu;
			this.DataView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DataView.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.DataView.Location = new System.Drawing.Point(0, 0);
			this.DataView.Name = "jrb_data";
			this.DataView.SetSelectionColor(Color.Empty);
			this.DataView.Size = new System.Drawing.Size(248, 216);
			this.DataView.TabIndex = 0;
			this.DataView.TabStop = false;
			this.DataView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DataView_MouseUp);
			this.DataView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DataView_KeyDown);
			this.DataView.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.DataView_MouseWheel);
			this.DataView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DataView_MouseDown);
			// 
			// popupMenu
			// 
			this.popupMenu.Popup += new System.EventHandler(this.popupMenu_Popup);
			// 
			// IRCUserWin
			// 
			this.Controls.Add(this.DataView);
			this.Name = "IRCUserWin";
			this.Size = new System.Drawing.Size(248, 216);
			this.Enter += new System.EventHandler(this.OnControlEnter);
			this.ResumeLayout(false);
		}
		
		// forces the input focus to the rich text
		/// <summary>
		/// Gives focus to the rich text
		/// </summary>
		public void FocusView()
		{
			this.DataView.Focus();
		}
		
		/// <summary>
		/// Deltas from -40 to 40 move exactly one step, and 0 moves nothing. Larger deltas move
		/// Delta / 40 steps using integer division, so 120 scrolls 3 steps up, -240 scrolls 6 steps
		/// down, and 100 scrolls 2 steps.
		/// </summary>
		private void DataView_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e.Delta >= 0 && e.Delta <= 40) || (e.Delta <= 0 && e.Delta >= -40))
			{
				if(e.Delta > 0)
				{
					// scroll up
					this.DataView.ScrollTo(this.DataView.GetScrollValue() - 1);
				}
				else if(e.Delta < 0)
				{
					this.DataView.ScrollTo(this.DataView.GetScrollValue() + 1);
				}
			}
			else
			{
				// delta is /n*120
				this.DataView.ScrollTo(this.DataView.GetScrollValue() - (e.Delta/40));
			}
		}
		
		/// <summary>
		/// Copies only on a left-button release with a non-empty selection. Any button release then
		/// collapses the selection at the end of the text and refocuses the box, so selected text
		/// does not stay highlighted.
		/// </summary>
		private void DataView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(sender.Equals(this.DataView))
			{
				if(e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					// copy the selection
					if(this.DataView.GetSelectionLength() != 0)
					{
						this.DataView.CopySelection();
					}
				}
				
				this.DataView.SelectRange(this.DataView.GetTextEnd(), 0);
				this.FocusView();
			}
		}
		
		private void OnControlEnter(object sender, System.EventArgs e)
		{
			// forces focus
			this.FocusView();
		}

		/// <summary>
		/// Reached from the host's CloseRequested event and from Ctrl+F4 with null arguments; only
		/// the raw and user-window kinds send /close.
		/// </summary>
		private void CloseWindow(object sender, System.EventArgs e)
		{
			// either called from menu or from Ctrl+F4
			if(this.context.IsOptions || this.context.IsList)
			{
				if(this.context.IsAttached())
				{
					this.context.Irc.SendCommand(this.context, "/close");
				}				
			}
		}
		
		/// <summary>
		/// Runs on the host's Deactivated event and picks Options.Node for the raw log or
		/// List.TreeNode for a user window. Nothing happens while the context is detached or no
		/// tree window exists.
		/// </summary>
		private void SelectTreeNode(object sender, System.EventArgs e)
		{
			// select the matching node in the tree
			
			// only needs to happen when the userwin or rawlog is in focus
			
			if(this.context.IsAttached())
			{
				if(this.context.Irc.treeWindow != null)
				{
					if(this.context.IsOptions)
					{
						// raw log
						context.Irc.treeWindow.SelectNode(this.context.Options.Node);
					}
					else if(this.context.IsList)
					{
						// userwin
						context.Irc.treeWindow.SelectNode(this.context.List.TreeNode);
					}
				}
			}
		}
		
		/// <summary>
		/// Up and Down move one step, as do PageUp and PageDown when Shift or Control is held;
		/// plain PageUp and PageDown use the box's page methods. Home and End jump to the scroll
		/// minimum and maximum. Left and Right are consumed with no action. Ctrl+F and Ctrl+G here
		/// check only IsAttached, not the view kind.
		/// </summary>
		private void DataView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// smooth scrolling!
			
			if(e.KeyCode == System.Windows.Forms.Keys.Up)
			{
				// up 1
				this.DataView.ScrollTo(this.DataView.GetScrollValue() - 1);
				e.Handled = true;
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.Down)
			{
				// dn 1
				this.DataView.ScrollTo(this.DataView.GetScrollValue() + 1);
				e.Handled = true;
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.PageUp)
			{
				if(e.Shift || e.Control)
				{
					this.DataView.ScrollTo(this.DataView.GetScrollValue() - 1);
				}
				else
				{
					this.DataView.PageUp();
				}
				e.Handled = true;
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.PageDown)
			{
				if(e.Shift || e.Control)
				{
					this.DataView.ScrollTo(this.DataView.GetScrollValue() + 1);
				}
				else
				{
					this.DataView.PageDown();
				}
				e.Handled = true;
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.Home)
			{
				this.DataView.ScrollTo(this.DataView.GetScrollMinimum());
				e.Handled = true;
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.End)
			{
				this.DataView.ScrollTo(this.DataView.GetScrollMaximum());
				e.Handled = true;
			}
			else if(e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				// free/dock active window
				
				// only if the window is open
				if(this.context.IsOptions || this.context.IsList)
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
			else if(e.KeyCode == System.Windows.Forms.Keys.F && e.Control)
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
			else if(e.KeyCode == System.Windows.Forms.Keys.G && e.Control)
			{
				if(this.context.IsAttached())
				{
					// search last again
					this.context.Irc.SendCommand(this.context, "/find");
					e.Handled = true;
				}
			}
			
			else if(e.KeyCode == System.Windows.Forms.Keys.Left || e.KeyCode == System.Windows.Forms.Keys.Right)
			{
				// retard the super-cpu-time-induced-sound
				e.Handled = true;
			}
			
		}
		
		/// <summary>
		/// Fills the menu from the first section named "Raw" or "UserWindow", matching the view
		/// kind and ignoring case.
		/// </summary>
		private void popupMenu_Popup(object sender, System.EventArgs e)
		{
			// builds the menu
			if(sender.Equals(this.popupMenu))
			{
				if(this.context.IsOptions || this.context.IsList)
				{
					if(this.context.IsAttached())
					{
						foreach(MenuSection section in this.context.Irc.MenuServers)
						{
							if(string.Compare(section.SectionName, this.context.IsOptions ? "Raw" : "UserWindow", true) == 0)
							{
								section.FillMenu(this.context, this.popupMenu);
								break;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Applies the same image and red-text rule to whichever node belongs to the kind:
		/// Options.Node for the raw log, List.TreeNode for a user window. A null host, host page or
		/// node skips the update.
		/// </summary>
		private void UpdateTabImage(object sender, System.EventArgs e)
		{
			// Set image on data window tab
			if(this.context.IsAttached())
			{
				if(this.context.IsOptions)
				{
					if(this.HostDock != null)
					{
						if(this.HostDock.GetHostPage() != null)
						{
							if(this.context.Options.Node != null)
							{
								this.context.Options.Node.ImageIndex = this.context.Options.Node.SelectedImageIndex = this.HostDock.GetHostPage().ImageIndex;
								if(this.HostDock.GetHostPage().ImageIndex == this.HostDock.GetFocusedImageIndex())
								{
									this.context.Options.Node.ForeColor = Color.FromArgb(212, 0, 0);
								}
								else
								{
									if(this.context.Options.Node.ForeColor != Color.Empty)
									{
										this.context.Options.Node.ForeColor = Color.Empty;
									}
								}
							}
						}
					}
				}
				else if(this.context.IsList)
				{
					if(this.HostDock != null)
					{
						if(this.HostDock.GetHostPage() != null)
						{
							if(this.context.List.TreeNode != null)
							{
								this.context.List.TreeNode.ImageIndex = this.context.List.TreeNode.SelectedImageIndex = this.HostDock.GetHostPage().ImageIndex;
								if(this.HostDock.GetHostPage().ImageIndex == this.HostDock.GetFocusedImageIndex())
								{
									this.context.List.TreeNode.ForeColor = Color.FromArgb(212, 0, 0);
								}
								else
								{
									if(this.context.List.TreeNode.ForeColor != Color.Empty)
									{
										this.context.List.TreeNode.ForeColor = Color.Empty;
									}
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Side-button paging runs first, and the double-click check follows it independently. A
		/// left press with Clicks exactly 2 runs the command stored under "Raw" or "UserWindow".
		/// That command is sent with no CommandLine, and a missing option sends nothing.
		/// </summary>
		private void DataView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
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

			if(sender.Equals(this.DataView))
			{
				if(this.context.IsOptions || this.context.IsList)
				{
					if(this.context.IsAttached())
					{
						if(e.Button == System.Windows.Forms.MouseButtons.Left)
						{
							if(e.Clicks == 2)
							{
								string command;
								command = this.context.Irc.Config.GetOptionValue(this.context.IsOptions ? "Raw" : "UserWindow");
								if(command != null)
								{
									this.context.Irc.SendMessage(null, this.context, command);
								}
							}
						}						
					}
				}
			}
		}

	}
}
