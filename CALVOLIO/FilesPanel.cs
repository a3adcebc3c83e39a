/*
 * Wraps a FileListView in a dockable tab for a DCC context, configuring its font, colours and
 * display options from the IrcControl config at construction. Key, mouse, menu and folder events
 * from the list come back here: Escape frees or docks the pane, Ctrl+F4 sends "/close", mouse back
 * and forward buttons switch tabs, and folder changes retitle the tab. Both context menus open
 * with the "Files" menu section filling their Setup item. Handlers that talk to the IrcControl
 * only act while the context is a DCC that is still attached.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALVOLIO
{
	internal class FilesPanel : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.MenuItem listSeparatorItem;
		private System.Windows.Forms.ContextMenu listMenu;
		private System.Windows.Forms.ContextMenu folderMenu;
		private System.Windows.Forms.MenuItem folderSeparatorItem;
		private System.Windows.Forms.MenuItem listSetupItem;
		private System.Windows.Forms.MenuItem folderSetupItem;
		/// <summary>
		/// The DCC context this panel serves; its Dcc.Node is the tree node kept in step with the
		/// tab.
		/// </summary>
		private IrcControl.ClientContext context;

		internal FileListView fileList;
		public CALVOLIO.TabPageHost DockPane;

		public FilesPanel( IrcControl.ClientContext ctx )
		{
			InitializeComponent();
			context = ctx;
			ctx.Irc.Config.ApplyFont( fileList, "Files" );
			ctx.Irc.Config.ApplyColor( fileList, "FilesFill" );
			ctx.Irc.Config.ApplyColor( fileList, "FilesText" );
			fileList.SetShowLocation( ctx.Irc.Config.GetFilesShowLocation() );
			fileList.SetCanClose( ctx.Irc.Config.GetFilesShowTree() );
			fileList.SetShowStatusBar( ctx.Irc.Config.GetFilesShowStatusBar() );
			// The same GetFilesTrueIcons value picks Active or Inactive state and also sets
			// auto-reconnect.
			fileList.SetState( ctx.Irc.Config.GetFilesTrueIcons() ? FileListView.HubState.Active : FileListView.HubState.Inactive );
			fileList.SetAutoReconnect( ctx.Irc.Config.GetFilesTrueIcons() );
			// The host keeps the context in its Tag, and its close, icon-change and deactivation
			// events feed this panel's handlers.
			DockPane = new CALVOLIO.TabPageHost( new CALVOLIO.TabPageHost.ImageIndexSelector( IrcControl.ClientContext.GetNodeKey ), 11, 21, 22, "Files", "Files", this );
			DockPane.Tag = ctx;
			DockPane.CloseRequested += new System.EventHandler( CloseWindow );
			DockPane.ImageIndexChanged += new System.EventHandler( UpdateTabIcon );
			DockPane.Deactivated += new System.EventHandler( HandleActivated );
		}

		protected override void Dispose( bool disposing )
		{
			// The docking host is disposed with the panel and cleared so later handlers see null.
			if (DockPane != null) DockPane.Dispose();
			DockPane = null;
			Tag = null;
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		//Required method for Designer support - do not modify
		//the contents of this method with the code editor
		private void InitializeComponent()
		{
			this.fileList = new FileListView();
			this.listMenu = new System.Windows.Forms.ContextMenu();
			this.listSetupItem = new System.Windows.Forms.MenuItem();
			this.listSeparatorItem = new System.Windows.Forms.MenuItem();
			this.folderMenu = new System.Windows.Forms.ContextMenu();
			this.folderSetupItem = new System.Windows.Forms.MenuItem();
			this.folderSeparatorItem = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// fx_files
			// 
			this.fileList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fileList.SetListMenu(this.listMenu);
			this.fileList.Location = new System.Drawing.Point(0, 0);
			this.fileList.Name = "fx_files";
			this.fileList.Size = new System.Drawing.Size(600, 376);
			this.fileList.TabIndex = 0;
			this.fileList.SetFolderMenu(this.folderMenu);
			this.fileList.ListKeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
			this.fileList.ListMouseDown += new System.Windows.Forms.MouseEventHandler(this.HandleMouseDown);
			this.fileList.ListKeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleKeyPress);
			this.fileList.FolderChanged += new FileListView.FileActionHandler(this.HandleFolderChanged);
			// 
			// contextMenu1
			// 
			this.listMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																			   this.listSetupItem,
																			   this.listSeparatorItem});
			this.listMenu.Popup += new System.EventHandler(this.HandleMenuPopup);
			// 
			// menuItem1
			// 
			this.listSetupItem.Index = 0;
			this.listSetupItem.Text = "Setup";
			// 
			// menuItem2
			// 
			this.listSeparatorItem.Index = 1;
			this.listSeparatorItem.Text = "-";
			// 
			// contextMenu2
			// 
			this.folderMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																			   this.folderSetupItem,
																			   this.folderSeparatorItem});
			this.folderMenu.Popup += new System.EventHandler(this.HandleMenuPopup);
			// 
			// menuItem3
			// 
			this.folderSetupItem.Index = 0;
			this.folderSetupItem.Text = "Setup";
			// 
			// menuItem4
			// 
			this.folderSeparatorItem.Index = 1;
			this.folderSeparatorItem.Text = "-";
			// 
			// IRCFiles
			// 
			this.Controls.Add(this.fileList);
			this.Name = "IRCFiles";
			this.Size = new System.Drawing.Size(600, 376);
			this.Enter += new System.EventHandler(this.HandleEnter);
			this.ResumeLayout(false);

		}
		#endregion

		public void LoadFiles()
		{
		}

		private void HandleActivated(object sender, System.EventArgs e)
		{
			// Keeps the tree selection on this transfer's node when the panel becomes active.
			if (context.IsDcc && context.IsAttached() && context.Irc.treeWindow != null) 
				context.Irc.treeWindow.SelectNode(context.Dcc.Node);
		}

		private void HandleEnter(object sender, System.EventArgs e)
		{
			LoadFiles();
		}

		private void CloseWindow(object sender, System.EventArgs e)
		{
			if (context.IsDcc && context.IsAttached()) context.Irc.SendCommand(context, "/close");
		}

		private void UpdateTabIcon(object sender, System.EventArgs e)
		{
			if (context.IsDcc && context.IsAttached() && DockPane != null && DockPane.GetHostPage() != null && context.Dcc.Node != null)
			{
				// Both icon indexes of the DCC node take the tab's icon, and the red colour marks
				// the tab showing its focused icon.
				context.Dcc.Node.ImageIndex = context.Dcc.Node.SelectedImageIndex = DockPane.GetHostPage().ImageIndex;
				if (DockPane.GetHostPage().ImageIndex == DockPane.GetFocusedImageIndex())
					context.Dcc.Node.ForeColor = Color.FromArgb(212, 0, 0);
				else if (context.Dcc.Node.ForeColor != Color.Empty)
					context.Dcc.Node.ForeColor = Color.Empty;
			}
		}

		/// <summary>
		/// For example, switching to a folder entry named "incoming" sets the tab title to "Files:
		/// incoming".
		/// </summary>
		private void HandleFolderChanged(object sender, FileListView.FileActionArgs e)
		{
			// The tab title follows the folder being shown.
			DockPane.Text = "Files: " + e.GetEntry().GetName();
		}

		private void HandleMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Mouse back and forward buttons step through the host's tabs; other buttons are
			// ignored.
			if (e.Button == MouseButtons.XButton1)
				DockPane.SelectPrevious();
			else if (e.Button == MouseButtons.XButton2)
				DockPane.SelectNext();
		}

		private void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Escape and Ctrl+F4 with no Shift or Alt are the only keys handled; Ctrl+F4 goes
			// through CloseWindow, which sends "/close" only for an attached DCC context.
			if (e.KeyCode == Keys.Escape)
			{
				if (context.IsDcc && context.IsAttached())
				{
					// Escape toggles docking: a pane that needs detaching is freed, otherwise it
					// is docked.
					if (DockPane.NeedsDetach()) 
						context.Irc.SendCommand(context, "/free");
					else context.Irc.SendCommand(context, "/dock");
					e.Handled = true;
				}
			}
			else if (e.KeyCode == Keys.F4 && e.Control && !e.Shift && !e.Alt)
			{ e.Handled = true; CloseWindow(null, null); }
		}

		private void HandleKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Escape is marked handled here so the list does not act on it; KeyDown does the
			// docking.
			if (e.KeyChar == 27) e.Handled = true;
		}

		private void HandleMenuPopup(object sender, System.EventArgs e)
		{
			// Both menus share this handler; the "Files" menu section is matched without case and
			// fills in under the first item of whichever menu opened.
			if (sender.Equals(folderMenu) || sender.Equals(listMenu))
			{
				if (context.IsDcc && context.IsAttached())
				{
					foreach (IrcControl.MenuSection section in context.Irc.MenuServers)
					{
						if (String.Compare(section.SectionName, "Files", true) == 0)
						{
							// MenuItems[0] is the Setup item in both menus, so the section's
							// entries are placed under Setup; later sections are not consulted
							// after the first match.
							section.FillMenuItem(context, ((ContextMenu) sender).MenuItems[0]);
							break;
						}
					}
				}
			}
		}
	}
}
