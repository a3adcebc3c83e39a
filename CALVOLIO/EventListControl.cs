/*
 * Provides a dockable list of regex triggers for a dialog context, with one checkbox row per
 * trigger and the trigger kept in the item's Tag. Handlers that act on the dialog or the
 * IrcControl first require the context to be a dialog that is still attached. They then route
 * actions back through the IrcControl: slash commands for close, free and dock, SortBy for column
 * clicks, the "Events" menu section for the context menu, and direct edits to RegexTriggers for
 * Delete. Checkbox toggles write a trigger's enabled state, and a MouseDown, ItemCheck, MouseUp
 * sequence keeps a double-click from flipping it while EventEditForm opens.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALVOLIO
{
	internal class EventListControl : System.Windows.Forms.UserControl
	{
		internal System.Windows.Forms.ListView eventList;
		internal System.Windows.Forms.ColumnHeader matchColumn;
		internal System.Windows.Forms.ColumnHeader commandColumn;
		private System.Windows.Forms.ColumnHeader hitColumn;
		private System.Windows.Forms.ContextMenu listMenu;
		/// <summary>
		/// Context this list belongs to; its IsDialog and IsAttached checks gate the handlers that
		/// act on the dialog or the IrcControl.
		/// </summary>
		private IrcControl.ClientContext context;
		internal System.Windows.Forms.ColumnHeader serverColumn;
		private System.ComponentModel.Container components = null;
		
		public CALVOLIO.TabPageHost DockPane;
		/// <summary>
		/// Set by the second click of a double-click that will open the editor; while set,
		/// HandleItemCheck ignores checkbox changes, and HandleMouseUp restores the checkbox and
		/// clears it.
		/// </summary>
		private bool suppressCheck;

		public EventListControl( IrcControl.ClientContext ctx )
		{
			InitializeComponent();
			context = ctx;
			// Font and both colours come from the config under the "Events" keys before the host
			// is built.
			ctx.Irc.Config.ApplyFont( eventList, "Events" );
			ctx.Irc.Config.ApplyColor( eventList, "EventsFill" );
			ctx.Irc.Config.ApplyColor( eventList, "EventsText" );
			DockPane = new CALVOLIO.TabPageHost( new CALVOLIO.TabPageHost.ImageIndexSelector( IrcControl.ClientContext.GetNodeKey ), 16, 21, 22, "Events", "Events", this );
			// The host keeps the context in its Tag, and its close, icon-change and deactivation
			// events are routed to this control's handlers.
			DockPane.Tag = ctx;
			DockPane.CloseRequested += new System.EventHandler( CloseWindow );
			DockPane.ImageIndexChanged += new System.EventHandler( UpdateTabIcon );
			DockPane.Deactivated += new System.EventHandler( HandleActivated );
		}

		protected override void Dispose( bool disposing )
		{
			// The host is disposed and cleared before base disposal; UpdateTabIcon checks DockPane
			// for null and so does nothing afterwards.
			if (DockPane != null) DockPane.Dispose();
			DockPane = null;
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		//Required method for Designer support - do not modify
		//the contents of this method with the code editor
		private void InitializeComponent()
		{
			this.eventList = new System.Windows.Forms.ListView();
			this.hitColumn = new System.Windows.Forms.ColumnHeader();
			this.serverColumn = new System.Windows.Forms.ColumnHeader();
			this.matchColumn = new System.Windows.Forms.ColumnHeader();
			this.commandColumn = new System.Windows.Forms.ColumnHeader();
			this.listMenu = new System.Windows.Forms.ContextMenu();
			this.SuspendLayout();
			// 
			// lv_eventlist
			// 
			this.eventList.AllowColumnReorder = true;
			this.eventList.BackColor = System.Drawing.Color.White;
			this.eventList.CheckBoxes = true;
			this.eventList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																				 this.hitColumn,
																				 this.serverColumn,
																				 this.matchColumn,
																				 this.commandColumn});
			this.eventList.ContextMenu = this.listMenu;
			this.eventList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eventList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.eventList.ForeColor = System.Drawing.Color.Black;
			this.eventList.FullRowSelect = true;
			this.eventList.Location = new System.Drawing.Point(0, 0);
			this.eventList.Name = "lv_eventlist";
			this.eventList.Size = new System.Drawing.Size(488, 136);
			this.eventList.TabIndex = 0;
			this.eventList.TabStop = false;
			this.eventList.View = System.Windows.Forms.View.Details;
			this.eventList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
			this.eventList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HandleMouseDown);
			this.eventList.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleKeyPress);
			this.eventList.DoubleClick += new System.EventHandler(this.HandleDoubleClick);
			this.eventList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HandleMouseUp);
			this.eventList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.HandleColumnClick);
			this.eventList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.HandleItemCheck);
			// 
			// columnHeader1
			// 
			this.hitColumn.Text = "A | Hit";
			this.hitColumn.Width = 50;
			// 
			// columnHeader2
			// 
			this.serverColumn.Text = "Net/Server";
			this.serverColumn.Width = 80;
			// 
			// columnHeader3
			// 
			this.matchColumn.Text = "Match";
			this.matchColumn.Width = 200;
			// 
			// columnHeader4
			// 
			this.commandColumn.Text = "Command";
			this.commandColumn.Width = 200;
			// 
			// listMenu
			// 
			this.listMenu.Popup += new System.EventHandler(this.HandleMenuPopup);
			// 
			// IRCEventList
			// 
			this.Controls.Add(this.eventList);
			this.Name = "IRCEventList";
			this.Size = new System.Drawing.Size(488, 136);
			this.Resize += new System.EventHandler(this.HandleResize);
			this.Enter += new System.EventHandler(this.HandleEnter);
			this.ResumeLayout(false);

		}
		#endregion

		public void FocusList()
		{
			eventList.Focus();
		}

		private void HandleActivated(object sender, System.EventArgs e)
		{
			if (context.IsDialog && context.IsAttached() && context.Irc.treeWindow != null)
				context.Irc.treeWindow.SelectNode(context.Dialog.Node);
		}

		private void HandleEnter(object sender, System.EventArgs e)
		{
			FocusList();
		}

		private void CloseWindow(object sender, System.EventArgs e)
		{
			if (context.IsDialog && context.IsAttached()) context.Irc.SendCommand(context, "/close");
		}

		private void HandleDoubleClick(object sender, System.EventArgs e)
		{
			// Only one editor at a time: double-click is ignored while eventEditor is set.
			if (eventList.SelectedItems.Count == 1 && context.IsDialog && context.IsAttached() && context.Irc.eventEditor == null)
			{
				// The selected row's Tag is passed as the trigger to edit; a null Tag opens the
				// form in new-entry mode.
				context.Irc.eventEditor = new EventEditForm(context.Irc, (IrcControl.RegexTrigger) eventList.SelectedItems[0].Tag);
			}
		}

		private void HandleMenuPopup(object sender, System.EventArgs e)
		{
			if (sender.Equals(listMenu) && context.IsDialog && context.IsAttached())
			{
				// Only the first section named "Events", compared without case, fills the menu;
				// the designer adds no items, so with no match the menu stays empty.
				foreach (IrcControl.MenuSection section in context.Irc.MenuServers)
				{
					if (String.Compare(section.SectionName, "Events", true) == 0)
					{
						section.FillMenu(context, listMenu);
						break;
					}
				}
			}
		}

		private void HandleKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (context.IsDialog && context.IsAttached())
				{
					// Escape toggles docking: a pane that needs detaching is freed, otherwise it
					// is docked.
					if (DockPane.NeedsDetach())
						context.Irc.SendCommand(context, "/free");
					else
						context.Irc.SendCommand(context, "/dock");
					e.Handled = true;
				}
			}
			else if (e.KeyCode == Keys.F4 && e.Control && !e.Shift && !e.Alt)
			{
				// Ctrl+F4 with no other modifier closes through the same path as the host's close
				// request.
				e.Handled = true; CloseWindow(null, null);
			}
			else if (e.KeyCode == Keys.Delete && context.IsDialog && context.IsAttached() && eventList.SelectedItems.Count > 0)
			{
				// Tags are copied first because removing triggers can change SelectedItems while
				// it is being walked.
				var removed = new ArrayList();
				foreach (ListViewItem item in eventList.SelectedItems)
					if (item.Tag != null) removed.Add(item.Tag);
				// Each removed trigger is also detached, and the dialog summary is refreshed once
				// after all removals.
				foreach (IrcControl.RegexTrigger trigger in removed)
				{
					context.Irc.RegexTriggers.Remove(trigger);
					trigger.Detach();
				}
				context.Dialog.UpdateSummary();
				e.Handled = true;
			}
		}

		private void HandleKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Marks Escape as handled on KeyPress; the docking action itself is done in
			// HandleKeyDown.
			if (e.KeyChar == 27) e.Handled = true;
		}

		private void HandleResize(object sender, System.EventArgs e)
		{
			// Splits remaining width equally between Match and Command; e.g. width 488 with
			// columns 50 and 80 gives (488-50-80-4)/2-10 = 167. Below 120 the columns keep their
			// widths.
			int width = (Width - hitColumn.Width - serverColumn.Width - 4) / 2 - 10;
			if (width >= 120)
			{
				if (matchColumn.Width != width) matchColumn.Width = width;
				if (commandColumn.Width != width) commandColumn.Width = width;
			}
		}

		private void HandleColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Columns map to SortBy keys 1 to 4 in designer order: Hit, Net/Server, Match and
			// Command; clicks do nothing for a detached or non-dialog context.
			if (context.IsDialog && context.IsAttached())
			{
				// Columns are found by reference, not index, because AllowColumnReorder lets the
				// user move them.
				if (eventList.Columns[e.Column] == hitColumn)
					context.Dialog.SortBy(1);
				else if (eventList.Columns[e.Column] == serverColumn)
					context.Dialog.SortBy(2);
				else if (eventList.Columns[e.Column] == matchColumn)
					context.Dialog.SortBy(3);
				else if (eventList.Columns[e.Column] == commandColumn)
					context.Dialog.SortBy(4);
			}
		}

		private void UpdateTabIcon(object sender, System.EventArgs e)
		{
			if (context.IsDialog && context.IsAttached() && DockPane != null && DockPane.GetHostPage() != null && context.Dialog.Node != null)
			{
				// Both ImageIndex and SelectedImageIndex are set so the tree node shows the tab's
				// icon whether or not it is selected.
				context.Dialog.Node.ImageIndex = context.Dialog.Node.SelectedImageIndex = DockPane.GetHostPage().ImageIndex;
				// The focused tab icon is mirrored in the tree node as a red label; otherwise the
				// colour is reset only when it was set.
				if (DockPane.GetHostPage().ImageIndex == DockPane.GetFocusedImageIndex())
					context.Dialog.Node.ForeColor = Color.FromArgb(212, 0, 0);
				else if (context.Dialog.Node.ForeColor != Color.Empty)
					context.Dialog.Node.ForeColor = Color.Empty;
			}
		}


		private void HandleMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Mouse back and forward buttons switch to the previous or next tab of the host.
			if (e.Button == System.Windows.Forms.MouseButtons.XButton1)
				DockPane.SelectPrevious();
			else if (e.Button == System.Windows.Forms.MouseButtons.XButton2)
				DockPane.SelectNext();

			else if (sender.Equals(eventList) && e.Clicks == 2 && context.IsDialog && context.IsAttached() && eventList.SelectedItems.Count == 1 &&
				context.Irc.eventEditor == null) suppressCheck = true;
		}

		private void HandleItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// Checkbox changes write straight to the trigger's enabled state unless suppressed.
			if (!suppressCheck && eventList.Items[e.Index].Tag != null)
				((IrcControl.RegexTrigger)eventList.Items[e.Index].Tag).IsEnabled = e.NewValue == CheckState.Checked;
		}

		private void HandleMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (suppressCheck)
			{
				// Restores the checkbox from the trigger, undoing any toggle caused by the
				// double-click.
				if (eventList.SelectedItems.Count == 1 && eventList.SelectedItems[0].Tag != null)
					eventList.SelectedItems[0].Checked = ((IrcControl.RegexTrigger)eventList.SelectedItems[0].Tag).IsEnabled;
				suppressCheck = false;
			}
		}
	}
}
