/*
 * Shows file transfers in a details list on a tab page host and turns keys, clicks and menu use on
 * it into client commands. The constructor applies the configured font and colors, then creates
 * the host, whose close, image-change and deactivate events call back into this control. Most
 * handlers act only when the context is an attached log; Ctrl+F4 is handled regardless but goes
 * through OnClose, which checks that itself. Sorting goes to context.Log.SortBy with a column key,
 * Delete removes the selected transfers, and resizing widens the File column to fill the width.
 */
using System;

using System.Windows.Forms;

namespace CALVOLIO
{
	/// <summary>
	/// File-transfer list in details view, with sorting, removal and a context menu.
	/// </summary>
	internal class TransferListControl : UserControl
	{
		/// <summary>
		/// The handlers act on the client only while this context is a log (IsLog) and attached.
		/// </summary>
		private IrcControl.ClientContext context;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Each row's Tag holds its DccTransfer; Delete and double-click read it from there.
		/// </summary>
		internal ListView transferList;
		internal ColumnHeader columnIo;
		internal ColumnHeader columnNick;
		internal ColumnHeader columnFile;
		internal ColumnHeader columnSize;
		internal ColumnHeader columnStatus;
		internal ColumnHeader columnProgress;
		internal ColumnHeader columnRate;
		internal ColumnHeader columnTime;
		internal ColumnHeader columnLeft;

		private System.Windows.Forms.ContextMenu contextMenu;

		public TransferListControl( IrcControl.ClientContext ctx )
		{
			InitializeComponent();
			context = ctx;
			ctx.Irc.Config.ApplyFont( transferList, "Transfers" );
			ctx.Irc.Config.ApplyColor( transferList, "TransfersFill" );
			ctx.Irc.Config.ApplyColor( transferList, "TransfersText" );
			// The host gets ctx as its Tag and GetNodeKey as its image selector; its three events
			// below route closing, image changes and deactivation back to this control.
			tree = new TabPageHost( new TabPageHost.ImageIndexSelector( IrcControl.ClientContext.GetNodeKey ), 7, 21, 22, "Transfers", "Transfers", this );
			tree.Tag = ctx;
			tree.CloseRequested += new EventHandler( OnClose );
			tree.ImageIndexChanged += new EventHandler( UpdateTreeNodeImage );
			tree.Deactivated += new EventHandler( OnSelectTreeNode );
		}

		protected override void Dispose( bool disposing )
		{
			// The host is disposed and dropped on every call, including when disposing is false;
			// UpdateTreeNodeImage checks tree for null afterwards.
			if ( tree != null )
			{
				tree.Dispose();
				tree = null;
			}

			Tag = null;

			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.transferList = new ListView();
			this.columnIo = new ColumnHeader();
			this.columnNick = new ColumnHeader();
			this.columnFile = new ColumnHeader();
			this.columnSize = new ColumnHeader();
			this.columnStatus = new ColumnHeader();
			this.columnProgress = new ColumnHeader();
			this.columnRate = new ColumnHeader();
			this.columnTime = new ColumnHeader();
			this.columnLeft = new ColumnHeader();
			this.contextMenu = new ContextMenu();
			this.SuspendLayout();
			// 
			// transferList
			// 
			this.transferList.AllowColumnReorder = true;
			this.transferList.BackColor = System.Drawing.Color.White;
			this.transferList.Columns.AddRange(new ColumnHeader[] {
																		this.columnIo,
																		this.columnNick,
																		this.columnFile,
																		this.columnSize,
																		this.columnStatus,
																		this.columnProgress,
																		this.columnRate,
																		this.columnTime,
																		this.columnLeft});
			this.transferList.ContextMenu = this.contextMenu;
			this.transferList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.transferList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.transferList.ForeColor = System.Drawing.Color.Black;
			this.transferList.FullRowSelect = true;
			this.transferList.Location = new System.Drawing.Point(0, 0);
			this.transferList.Name = "lv_translist";
			this.transferList.Size = new System.Drawing.Size(480, 150);
			this.transferList.TabIndex = 0;
			this.transferList.TabStop = false;
			this.transferList.View = System.Windows.Forms.View.Details;
			this.transferList.KeyDown += new System.Windows.Forms.KeyEventHandler(OnListKeyDown);
			this.transferList.MouseDown += new System.Windows.Forms.MouseEventHandler(OnListMouseDown);
			this.transferList.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnListKeyPress);
			this.transferList.DoubleClick += new System.EventHandler(OnListDoubleClick);
			this.transferList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(OnColumnClick);
			// 
			// columnIo
			// 
			this.columnIo.Text = "I/O";
			this.columnIo.Width = 32;
			// 
			// columnNick
			// 
			this.columnNick.Text = "Nick";
			this.columnNick.Width = 65;
			// 
			// columnFile
			// 
			this.columnFile.Text = "File";
			this.columnFile.Width = 103;
			// 
			// columnSize
			// 
			this.columnSize.Text = "Size";
			this.columnSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnSize.Width = 135;
			// 
			// columnStatus
			// 
			this.columnStatus.Text = "Status";
			this.columnStatus.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnStatus.Width = 70;
			// 
			// columnProgress
			// 
			this.columnProgress.Text = "Prog";
			this.columnProgress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnProgress.Width = 40;
			// 
			// columnRate
			// 
			this.columnRate.Text = "Rate";
			this.columnRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnRate.Width = 65;
			// 
			// columnTime
			// 
			this.columnTime.Text = "Time";
			this.columnTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnTime.Width = 55;
			// 
			// columnLeft
			// 
			this.columnLeft.Text = "Left";
			this.columnLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnLeft.Width = 55;
			// 
			// contextMenu
			// 
			this.contextMenu.Popup += new System.EventHandler(this.OnContextMenuPopup);
			// 
			// TransferListControl
			// 
			this.Controls.Add(this.transferList);
			this.Name = "IRCTransList";
			this.Size = new System.Drawing.Size(480, 150);
			this.Resize += new System.EventHandler(this.OnControlResize);
			this.Enter += new System.EventHandler(this.OnControlEnter);
			this.ResumeLayout(false);
		}
		#endregion

		public void FocusList()
		{
			transferList.Focus();
		}

		private void OnSelectTreeNode( object sender, EventArgs e )
		{
			// Deactivating the host selects the log's node in the tree window, but only when a
			// tree window exists.
			if ( context.IsLog && context.IsAttached() && context.Irc.treeWindow != null )
			{
				context.Irc.treeWindow.SelectNode( context.Log.Node );
			}
		}

		private void OnControlEnter( object sender, EventArgs e )
		{
			// Entering the user control passes focus straight to the list.
			FocusList();
		}

		private void OnClose( object sender, EventArgs e )
		{
			if ( context.IsLog && context.IsAttached() )
			{
				context.Irc.SendCommand( context, "/close" );
			}
		}

		private void OnContextMenuPopup( object sender, EventArgs e )
		{
			if ( sender.Equals( contextMenu ) )
			{
				if ( context.IsLog && context.IsAttached() )
				{
					// The first menu section named "Transfers", compared ignoring case, fills the
					// menu; later sections with the same name are skipped.
					foreach ( IrcControl.MenuSection section in context.Irc.MenuServers )
					{
						if ( String.Compare( section.SectionName, "Transfers", true ) == 0 )
						{
							section.FillMenu(context, contextMenu );
							break;
						}
					}
				}
			}
		}

		private void OnListKeyDown( object sender, KeyEventArgs e )
		{
			/** ESCAPE */

			if ( e.KeyCode == Keys.Escape )
			{
				if ( context.IsLog && context.IsAttached() )
				{
					// Escape toggles: /free is sent when the host reports it needs detaching,
					// /dock otherwise. Outside an attached log, Escape is left unhandled.
					if ( tree.NeedsDetach() )
					{
						context.Irc.SendCommand( context, "/free" );
					}
					else
					{
						context.Irc.SendCommand( context, "/dock" );
					}
					
					e.Handled = true;
					return;
				}
			}

			/** STRG + F4 */

			else if ( e.KeyCode == Keys.F4 && e.Control && !e.Shift && !e.Alt )
			{
				// The key is marked handled before OnClose runs, so Ctrl+F4 is swallowed even when
				// OnClose sends nothing.
				e.Handled = true;
				OnClose( null, null );
				return;
			}
	
			/** DEL */

			else if ( e.KeyCode == Keys.Delete && context.IsLog && context.IsAttached() && transferList.SelectedItems.Count > 0 )
			{
				// Each selected transfer is removed from the client's collection and then closed;
				// UpdateSummary runs once after the loop.
				foreach ( ListViewItem item in transferList.SelectedItems )
				{
					// Each transfer is removed from DccTransfers first and closed after that.
					IrcControl.DccTransfer transfer = (IrcControl.DccTransfer) item.Tag;
					context.Irc.DccTransfers.Remove( transfer );
					transfer.Close();
				}

				context.Log.UpdateSummary();
				e.Handled = true;
			}
		}

		private void OnListKeyPress( object sender, KeyPressEventArgs e )
		{
			/** ESCAPE */

			if ( e.KeyChar == 27 )
			{
				// KeyDown acts on Escape; KeyPress only marks the character handled.
				e.Handled = true;
			}
		}

		private void OnControlResize( object sender, EventArgs e )
		{
			// The File column takes the space left after the other eight columns, minus 4 for
			// borders and 20 for the scroll bar. With a 480-wide control and default widths it is
			// 480 - 517 - 24 = -61, so it stays unchanged.
			int fileWidth = Width - columnIo.Width - columnNick.Width - columnSize.Width - columnStatus.Width - columnProgress.Width - columnRate.Width - columnTime.Width - columnLeft.Width - 4 - 20;

			// The File column is never set below 80 pixels; smaller controls keep its last width.
			if ( fileWidth >= 80 && columnFile.Width != fileWidth )
			{
				columnFile.Width = fileWidth;
			}
		}

		private void OnColumnClick( object sender, ColumnClickEventArgs e )
		{
			// Only an attached log reacts to header clicks; the sorting itself is done by
			// context.Log.SortBy with the column's key.
			if ( context.IsLog && context.IsAttached() )
			{
				// Columns are matched by header object, not index, because AllowColumnReorder lets
				// the user move them; keys 1 to 9 follow the original column order.
				if ( transferList.Columns[ e.Column ] == columnIo )
				{
					context.Log.SortBy( 1 );
					return;
				}

				if (transferList.Columns[e.Column] == columnNick)
				{
					context.Log.SortBy( 2 );
					return;
				}

				if (transferList.Columns[e.Column] == columnFile)
				{
					context.Log.SortBy( 3 );
					return;
				}

				if (transferList.Columns[e.Column] == columnSize)
				{
					context.Log.SortBy( 4 );
					return;
				}
				if (transferList.Columns[e.Column] == columnStatus)
				{
					context.Log.SortBy( 5 );
					return;
				}

				if (transferList.Columns[e.Column] == columnProgress)
				{
					context.Log.SortBy( 6 );
					return;
				}

				if (transferList.Columns[e.Column] == columnRate)
				{
					context.Log.SortBy( 7 );
					return;
				}

				if (transferList.Columns[e.Column] == columnTime)
				{
					context.Log.SortBy( 8 );
					return;
				}

				if (transferList.Columns[e.Column] == columnLeft)
				{
					context.Log.SortBy( 9 );
					return;
				}
			}
		}

		private void UpdateTreeNodeImage( object sender, EventArgs e )
		{
			// Every reference is checked first, since this may run after Dispose has set tree to
			// null or before the log node exists.
			if ( context.IsLog && context.IsAttached() && tree != null && tree.GetHostPage() != null && context.Log.Node != null )
			{
				// The log node's normal and selected images both follow the host page's image
				// index.
				context.Log.Node.ImageIndex = context.Log.Node.SelectedImageIndex = tree.GetHostPage().ImageIndex;

				// The node turns red (212, 0, 0) when the page shows the focused image index;
				// otherwise its color is reset to Empty, with the assignment skipped when it
				// already is Empty.
				if ( tree.GetHostPage().ImageIndex == tree.GetFocusedImageIndex() )
				{
					context.Log.Node.ForeColor = System.Drawing.Color.FromArgb( 212, 0, 0 );
				}
				else
				{
					if ( context.Log.Node.ForeColor != System.Drawing.Color.Empty )
					{
						context.Log.Node.ForeColor = System.Drawing.Color.Empty;
					}
				}
			}
		}

		private void OnListMouseDown( object sender, MouseEventArgs e )
		{
			// The mouse side buttons call SelectPrevious and SelectNext on the host; other buttons
			// are ignored here.
			if ( e.Button == System.Windows.Forms.MouseButtons.XButton1 )
			{
				tree.SelectPrevious();
				return;
			}

			if ( e.Button == System.Windows.Forms.MouseButtons.XButton2 )
			{
				tree.SelectNext();
				return;
			}
		}

		private void OnListDoubleClick( object sender, EventArgs e )
		{
			// The double-click action runs only for exactly one selected item.
			if ( transferList.SelectedItems.Count == 1 && context.IsLog && context.IsAttached() )
			{
				// The "Transfers" option holds the command to run; when it is not set, a
				// double-click does nothing.
				string action = context.Irc.Config.GetOptionValue( "Transfers" );

				if ( action != null )
				{
					// Only the single selected row is used, as the check above guarantees exactly
					// one.
					ListViewItem item = transferList.SelectedItems[ 0 ];
					IrcControl.DccTransfer transfer = (IrcControl.DccTransfer) item.Tag;

					// All nine sub-items are joined with spaces after "- "; each item needs at
					// least nine sub-items or this throws.
					IrcControl.CommandLine line = new IrcControl.CommandLine( "- " + item.SubItems[0].Text + ' ' + item.SubItems[1].Text + ' ' + item.SubItems[2].Text + ' ' + item.SubItems[3].Text + ' ' + item.SubItems[4].Text + ' ' + item.SubItems[5].Text + ' ' + item.SubItems[6].Text + ' ' + item.SubItems[7].Text + ' ' + item.SubItems[8].Text, false, 0 );
					// When the item carries a transfer, the action runs in that transfer's session
					// rather than the list's own context.
					context.Irc.SendMessage( line, ( transfer != null ) ? new IrcControl.ClientContext( transfer.Session ) : context, action );
					line.Clear();
				}
			}
		}

		/// <summary>
		/// Host of this control's tab page; set in the constructor and null after Dispose.
		/// </summary>
		public TabPageHost tree;
	}
}
