/*
 * Wraps a TabControl whose tabs belong to TabPageHost objects, kept in the same order in pages and
 * tc.TabPages. Each instance joins the static instances list when built and leaves it on Dispose.
 * That list is the registry DockHostForm checks and also the set of drop targets while dragging. A
 * left press on a tab arms a drag, mouse moves draw a reversible frame over a target, and release
 * moves one or all pages to another group, pops them into a floating window, or flips the docked
 * edge. Static ComputeFlashState toggles a flash phase and polls every group, which also refreshes
 * floating window icons and titles.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CALVOLIO
{
	[DefaultValue(null), Browsable(false)]
	partial class DockableTabControl : UserControl
	{
		const int tcc = 5;
		const int fiz = 2;
		const int totalBorder = 10;
		const string xlsWidth = "80,75";
		const string xlsHeight = "6,3";
		private TabControl tc;

		//CMC
		ContextMenu cmc;
		MenuItem cmc_i1;
		MenuItem cmc_i2;
		MenuItem cmc_i3;
		MenuItem cmc_i4;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// During a drag, index i of this list is also index i of armb and armb2.
		/// </summary>
		public static ArrayList instances = new ArrayList();
		/// <summary>
		/// The flash phase, flipped on each ComputeFlashState call and read by the title and icon
		/// sync methods.
		/// </summary>
		internal static bool useAlternateIcon = false;
		/// <summary>
		/// Auto-hide flag. When true, an emptied control hides and its last page may be dragged
		/// away. When false, one page must stay behind.
		/// </summary>
		private bool si = true;
		bool bdc = true;
		/// <summary>
		/// Shared by every instance: it receives tab key-downs and Alt+digit keys from host forms,
		/// and its Handled value decides whether the key is consumed.
		/// </summary>
		public static KeyEventHandler KeyRouter = null;
		#region Fields
		/// <summary>
		/// The invariant converter reads "80,75" as Width 80, Height 75, the minimum that
		/// tabControl_Resize keeps the tab control at.
		/// </summary>
		Size ttcbtnS =
            (Size)TypeDescriptor.GetConverter(typeof
		(Size)).ConvertFromInvariantString(xlsWidth);
		public Form ownerForm = null;
		public ArrayList pages = new ArrayList();
		/// <summary>
		/// Set by the DockHostForm constructor. Non-null only while this group lives in a floating
		/// window.
		/// </summary>
		public DockHostForm hostForm = null;
		/// <summary>
		/// While true, RemovePage does not close the host form when the last page leaves.
		/// </summary>
		internal bool isDisposing = false;
		/// <summary>
		/// Set while AddPage reorders tabs, so SelectedIndexChanged neither updates history nor
		/// activates a page.
		/// </summary>
		internal bool isSwitchingTabs = false;
		internal static bool iconsLoaded = false;
		internal static Icon normalIcon = null;
		internal static Icon alternateIcon = null;
		internal static Icon flashIcon = null;
		//Tab Functions
		private TabPage[] rts = new TabPage[2];
		TabPageHost cstp = null;
		/// <summary>
		/// Non-null, and equal to this, only while a drag is armed. It blocks new mouse-down
		/// handling until mouse-up clears it.
		/// </summary>
		private DockableTabControl JTC = null;
		TabPageHost ctabItem = null;
		/// <summary>
		/// The frame currently drawn on screen. Because the frame is reversible, drawing the same
		/// rectangle again erases it.
		/// </summary>
		Rectangle curRect = Rectangle.Empty;
		/// <summary>
		/// 0 until the mouse leaves the drag threshold after a press, 1 once targets are collected.
		/// </summary>
		int lcesec = 0;
		Point lcrMousePos = Point.Empty;
		/// <summary>
		/// Offset of the press point from this control's top-left corner, so a free-floating frame
		/// stays under the cursor at the same grab point.
		/// </summary>
		Point ldm = Point.Empty;
		Point oldPos = Point.Empty;
		Rectangle[] armb = null;
		Rectangle[] armb2 = null;
		/// <summary>
		/// -1 no drag, 0 plain left drag, 1 Shift drag (all pages), 2 Ctrl drag (flip docked edge).
		/// </summary>
		int csmb = -1;
		/// <summary>
		/// Tabs taken out by SaveTabs. Non-null means a save is pending and not yet restored.
		/// </summary>
		private ArrayList uTC = null;
		TabPage lastSelectedTC = null;
		private bool isSuspended = false;
		#endregion

		public DockableTabControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Registration makes this instance a drag target and lets DockHostForm accept it.
			instances.Add(this);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Set before ReleaseAll so that removing the last page does not close the host form,
			// which is disposed at the end instead.
			this.isDisposing = true;
			ReleaseAll();
			if (instances.Count > 0)
			{
				instances.Remove(this);
			}
			this.Tag = null;
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
			if (this.hostForm != null)
			{
				this.hostForm.Dispose();
				this.hostForm = null;
			}
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tc = new System.Windows.Forms.TabControl();
			this.cmc = new System.Windows.Forms.ContextMenu();
			this.cmc_i1 = new System.Windows.Forms.MenuItem();
			this.cmc_i2 = new System.Windows.Forms.MenuItem();
			this.cmc_i4 = new System.Windows.Forms.MenuItem();
			this.cmc_i3 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// tc
			// 
			this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tc.Name = "tc";
			this.tc.SelectedIndex = 0;
			this.tc.Size = new System.Drawing.Size(128, 58);
			this.tc.TabIndex = 0;
			this.tc.TabStop = false;
			this.tc.Resize += new System.EventHandler(this.tabControl_Resize);
			this.tc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tabControl_KeyDown);
			this.tc.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabControl_MouseUp);
			this.tc.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabControl_MouseDown);
			this.tc.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// cmc
			// 
			this.cmc.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.cmc_i1,
            this.cmc_i2,
            this.cmc_i4,
            this.cmc_i3});
			// 
			// cmc_i1
			// 
			this.cmc_i1.Index = 0;
			this.cmc_i1.Text = "Close";
			this.cmc_i1.Click += new System.EventHandler(this.cmc_Item_Click);
			// 
			// cmc_i2
			// 
			this.cmc_i2.Index = 1;
			this.cmc_i2.Text = "-";
			// 
			// cmc_i4
			// 
			this.cmc_i4.Index = 2;
			this.cmc_i4.Text = "Free";
			this.cmc_i4.Click += new System.EventHandler(this.cmc_Item_Click);
			// 
			// cmc_i3
			// 
			this.cmc_i3.Index = 3;
			this.cmc_i3.Text = "Dock";
			this.cmc_i3.Click += new System.EventHandler(this.cmc_Item_Click);
			// 
			// JTabControl
			// 
			this.Controls.Add(this.tc);
			this.Name = "JTabControl";
			this.Size = new System.Drawing.Size(128, 58);
			this.ResumeLayout(false);

		}
		#endregion
		#region Global JTC
		/// <summary>
		/// True from construction until Dispose removes the instance.
		/// </summary>
		public static bool IsRegistered(DockableTabControl JTC)
		{
			return instances.Contains(JTC);
		}
		/// <summary>
		/// Returns the highest GetDocumentLevel of all groups (0, 1 or 2), turned into 3 when it is
		/// 2 and the freshly toggled phase is on. With levels 1 and 2, successive calls give 3, 2,
		/// 3, 2. The toggle comes first, so each GetDocumentLevel call syncs floating windows to
		/// the new phase.
		/// </summary>
		public static int ComputeFlashState()
		{
			int r = 0;
			int n = 0;
			useAlternateIcon =
                !useAlternateIcon;
			foreach (DockableTabControl a in instances)
			{
				n = a.GetDocumentLevel();

				if (n > r)
				{
					r = n;
				}
			}
			if (r == 2 && useAlternateIcon)
			{
				r = 3;
			}
			return r;
		}
		public static void SetIcons(Icon plain, Icon para, Icon win7)
		{
			// All three icons are required. If any is null, the call changes nothing and
			// iconsLoaded keeps its value.
			if (plain != null && para != null && win7 != null)
			{
				DockableTabControl.normalIcon = plain;
				DockableTabControl.alternateIcon = para;
				DockableTabControl.flashIcon = win7;
				DockableTabControl.iconsLoaded = true;
			}
		}
		#endregion

		#region Get / Set FTC properties

		public bool GetMultiline()
		{
			return tc.Multiline;
		}
		public void SetMultiline(bool value)
		{
			// Each setter takes the tabs out, changes the TabControl property and puts them back
			// with the same selection. SaveTabs and RestoreTabs do nothing while suspended.
			SaveTabs();
			tc.Multiline = value;
			RestoreTabs();
		}

		public TabAlignment GetAlignment()
		{
			return tc.Alignment;
		}
		public void SetAlignment(TabAlignment value)
		{
			SaveTabs();
			tc.Alignment = value;
			RestoreTabs();
		}

		public TabAppearance GetAppearance()
		{
			return tc.Appearance;
		}
		public void SetAppearance(TabAppearance value)
		{
			SaveTabs();
			tc.Appearance = value;
			RestoreTabs();
		}

		public bool GetShowToolTips()
		{
			return tc.ShowToolTips;
		}
		public void SetShowToolTips(bool value)
		{
			SaveTabs();
			tc.ShowToolTips = value;
			RestoreTabs();
		}

		public TabSizeMode GetSizeMode()
		{
			return tc.SizeMode;
		}
		public void SetSizeMode(TabSizeMode value)
		{
			SaveTabs();
			tc.SizeMode = value;
			RestoreTabs();
		}
		public ImageList GetImageList()
		{
			return tc.ImageList;
		}
		public void SetImageList(ImageList value)
		{
			SaveTabs();
			tc.ImageList = value;
			RestoreTabs();
		}
		public Point GetPadding()
		{
			return tc.Padding;
		}
		public void SetPadding(Point value)
		{
			SaveTabs();
			tc.Padding = value;
			RestoreTabs();
		}
		public bool GetHotTrack()
		{
			return tc.HotTrack;
		}
		public void SetHotTrack(bool value)
		{
			SaveTabs();
			tc.HotTrack = value;
			RestoreTabs();
		}
		public bool GetAutoHide()
		{
			return si;
		}
		public void SetAutoHide(bool value)
		{
			// Turning auto-hide on hides an empty control at once. Turning it off never shows it.
			si = value; if (value && pages.Count < 1) { this.Visible = false; }
		}

		public bool GetKeepSorted()
		{
			return bdc;
		}
		public void SetKeepSorted(bool value)
		{
			bdc = value;
		}
		/// <summary>
		/// 2 when any page is pinned, else 1 when any page is active, else 0. A floating window
		/// also refreshes its icon and title here, so it blinks with the flash phase.
		/// </summary>
		public int GetDocumentLevel()
		{
			int r = 0;
			foreach (TabPageHost a in pages)
			{
				if (a.GetIsPinned()) { r = 2; break; }
				if (a.GetIsActive()) { r = 1; }
			}
			if (hostForm != null)
			{
				SyncFormIconForAll();
				SyncFormTextForAll();
			}
			return r;
		}

		public Size GetMinimumSize()
		{
			return ttcbtnS;
		}
		public void SetMinimumSize(Size value)
		{
			ttcbtnS = value;
		}

		#endregion
		#region Tab Management

		/// <summary>
		/// Matches the selected TabPage against each page's host page. Returns null when there are
		/// no tabs, no selection or no owning page.
		/// </summary>
		public TabPageHost GetSelectedPage()
		{
			if (tc.TabCount == 0 || tc.SelectedTab == null)
			{
				return null;
			}
			foreach (TabPageHost jtp in pages)
			{
				if (jtp.GetHostPage() == tc.SelectedTab)
				{
					return jtp;
				}
			}
			return null;
		}
		public void SelectPage(TabPageHost value)
		{
			if (value == null || !ContainsPage(value) || value.GetHostPage() == null)
			{
				return;
			}
			// Reselecting the current tab raises no SelectedIndexChanged, so the Deactivate(true)
			// call that ActivateCurrentPage would make is made directly.
			if (tc.SelectedTab != value.GetHostPage())
			{
				tc.SelectedTab = value.GetHostPage();
			}
			else
			{
				value.Deactivate(true);
			}
		}


		internal void SaveTabs()
		{
			// Returns when a save is already pending, so nested calls keep the first snapshot.
			// With zero tabs nothing is saved and RestoreTabs returns early.
			if (isSuspended || uTC != null) return;
			if (tc.TabCount > 0)
			{
				this.lastSelectedTC = tc.SelectedTab;
				this.uTC = new ArrayList(tc.TabPages);
				tc.TabPages.Clear();
			}
		}

		internal void RestoreTabs()
		{
			if (isSuspended || uTC == null) return;
			// Tabs return in their saved order, which keeps them aligned with pages.
			foreach (TabPage tp in this.uTC)
			{
				tc.TabPages.Add(tp);
			}
			if (lastSelectedTC != null)
			{
				tc.SelectedTab = lastSelectedTC;
			}
			lastSelectedTC = null;
			uTC.Clear();
			uTC = null;
		}

		internal void SetSuspended(bool suspend)
		{
			isSuspended = suspend;
		}
		public bool ContainsPage(TabPageHost ft)
		{
			return pages.Contains(ft);
		}
		public void AddPage(TabPageHost ft)
		{
			// A page already in this group is ignored. The first group a page joins becomes its
			// primaryGroup, and a later docked group becomes its secondaryGroup.
			if (ContainsPage(ft)) { return; }

			if (ft.GetHostPage() == null) { ft.SetHostPage(new TabPage(ft.GetTitle())); }
			if (ft.primaryGroup == null) { ft.primaryGroup = this; }
			else if (ft.primaryGroup != this && hostForm == null) { ft.secondaryGroup = this; }
			ft.currentGroup = this;

			tc.TabPages.Add(ft.GetHostPage());
			pages.Add(ft);
			// The new page sits last and moves to the index of the first page with a larger
			// SelectImageIndex. For values 0, 2, 5 and a new 3, the loop stops at i = 2, giving 0,
			// 2, 3, 5. Both lists move together, and the previous selection is put back afterward.
			if (GetKeepSorted() && pages.Count > 1)
			{
				int i = 0;
				int firstAvail = ft.SelectImageIndex();
				foreach (TabPageHost jtp in pages)
				{
					if (jtp.SelectImageIndex() > firstAvail)
					{
						TabPage itp = tc.SelectedTab;
						isSwitchingTabs = true;
						// The page is moved by remove and insert: assigning a TabPage that is
						// already in the collection to another index fails under Mono.
						pages.Remove(ft);
						pages.Insert(i, ft);
						tc.TabPages.Remove(ft.GetHostPage());
						tc.TabPages.Insert(i, ft.GetHostPage());
						isSwitchingTabs = false;
						tc.SelectedTab = itp;
						break;
					}
					i++;
				}
			}
			if (pages.Count > 0 && !this.Visible)
			{
				this.Visible = true;
			}
		}
		/// <summary>
		/// The TabPage is only taken out, not disposed, so AttachToGroup can add it to another
		/// group. An emptied floating window closes.
		/// </summary>
		public void RemovePage(TabPageHost ft)
		{
			// References to the departing page are cleared from history, drag and context-menu
			// state, so none of them point into another group.
			if (!ContainsPage(ft)) { return; }
			TabPage tp = ft.GetHostPage();
			if (rts[0] == tp) { rts[0] = null; }
			if (rts[1] == tp) { rts[1] = null; }
			if (ctabItem == ft) { ctabItem = null; }
			if (cstp == ft) { cstp = null; }
			pages.Remove(ft);
			tc.TabPages.Remove(tp);
			ft.currentGroup = null;
			if (pages.Count < 1)
			{
				if (si) { this.Visible = false; }
				if (hostForm != null && !isDisposing) { hostForm.Close(); }
			}
			else
			{
				SyncFormTextForAll();
			}
		}
		/// <summary>
		/// Iterates a copy because RemovePage changes pages. With dispose true, each page gets
		/// ActivateAndFocus instead of a direct RemovePage.
		/// </summary>
		private void ReleaseAll(bool dispose)
		{
			if (pages.Count > 0)
			{
				ArrayList otabs = new ArrayList();
				otabs.AddRange(pages);
				foreach (TabPageHost jtp in otabs)
				{
					if (dispose)
					{
						jtp.ActivateAndFocus();
					}
					else
					{
						RemovePage(jtp);
					}
				}
				otabs.Clear();
				otabs = null;
			}
		}
		public void ReleaseAll()
		{
			ReleaseAll(false);
		}
		public void CloseAll()
		{
			// CloseAll runs while the host form closes and the control is disposed next, so
			// RemovePage must not close the emptied form a second time.
			isDisposing = true;
			ReleaseAll(true);
		}
		public TabPageHost CreatePage(TabPageHost.ImageIndexSelector ff, int mousex, int mousey, int noneImageIndex, string title, string text, Control control)
		{
			TabPageHost ftab = new TabPageHost(ff, mousex, mousey, noneImageIndex, title, text, control);
			this.AddPage(ftab); return ftab;
		}
		/// <summary>
		/// Calls Deactivate(true) on the selected page, if any. This is where tab selection,
		/// mouse-up and menu close all end.
		/// </summary>
		public void ActivateCurrentPage()
		{
			TabPageHost curt = GetSelectedPage();
			if (curt != null)
			{
				curt.Deactivate(true);
			}
		}

		/// <summary>
		/// Stops at the last page and does not wrap. Nothing happens when no page is selected.
		/// SelectPreviousPage mirrors this at index 0.
		/// </summary>
		public void SelectNextPage()
		{
			int curOrder = pages.IndexOf(GetSelectedPage());
			if (curOrder != -1)
			{
				curOrder++;
				if (curOrder < pages.Count) { this.SelectPage((TabPageHost)pages[curOrder]); }
			}
		}

		public void SelectPreviousPage()
		{
			int curOrder = pages.IndexOf(GetSelectedPage());
			if (curOrder != -1)
			{
				curOrder--;
				if (curOrder >= 0) { this.SelectPage((TabPageHost)pages[curOrder]); }
			}
		}

		public void RestorePreviousPage()
		{
			// Only acts when the previous tab is still in this control and is not already
			// selected.
			if (rts[1] != null && tc.TabPages.Contains(rts[1]) && tc.SelectedTab != rts[1])
			{
				foreach (TabPageHost jtp in pages)
				{
					if (jtp.GetHostPage() == rts[1])
					{
						SelectPage(jtp);
						break;
					}
				}
			}
		}
		#endregion

		#region Title/Icon Management
		internal void SyncFormText(bool isMain)
		{
			if (hostForm == null) { return; }
			// Without icons, a pinned window blanks its title during the on phase, so the title
			// blinks. Otherwise the title follows the selected page.
			if (!DockableTabControl.iconsLoaded)
			{
				if (isMain && DockableTabControl.useAlternateIcon)
				{
					this.hostForm.Text = null;
					return;
				}
			}
			TabPageHost a = GetSelectedPage();
			if (a != null && this.hostForm.Text != a.Text)
			{
				this.hostForm.Text = a.Text;
			}
		}
		internal void SyncFormIcon(bool win7floatdoc, bool commitchange)
		{
			if (hostForm == null || !DockableTabControl.iconsLoaded)
			{
				return;
			}
			// Pinned pages alternate flashIcon and alternateIcon with the phase. Otherwise
			// alternateIcon marks an active page and normalIcon means none. The icon is only
			// assigned when it differs.
			if (commitchange)
			{
				if (DockableTabControl.useAlternateIcon)
				{
					if (hostForm.Icon != DockableTabControl.flashIcon)
					{
						hostForm.Icon = DockableTabControl.flashIcon; return;
					}
				}
				else
				{
					if (hostForm.Icon != DockableTabControl.alternateIcon)
					{
						hostForm.Icon = DockableTabControl.alternateIcon; return;
					}
				}
			}
			else
			{
				if (win7floatdoc)
				{
					if (hostForm.Icon != DockableTabControl.alternateIcon) { hostForm.Icon = DockableTabControl.alternateIcon; return; }
				}
				else
				{
					if (hostForm.Icon != DockableTabControl.normalIcon) { hostForm.Icon = DockableTabControl.normalIcon; return; }
				}
			}
		}
		internal void SyncFormTextForAll()
		{
			if (hostForm == null) return;
			if (!DockableTabControl.iconsLoaded)
			{
				foreach (TabPageHost a in pages)
				{
					if (a.GetIsPinned())
					{
						this.SyncFormText(true);
						return;
					}
				}
			}
			this.SyncFormText(false);
		}
		internal void SyncFormIconForAll()
		{
			if (hostForm == null || !DockableTabControl.iconsLoaded)
			{
				return;
			}
			bool gotFloat = false;
			// A pinned page decides at once. An active page only counts when no page is pinned.
			foreach (TabPageHost a in pages)
			{
				if (a.GetIsPinned())
				{
					this.SyncFormIcon(true, true); return;
				}
				if (a.GetIsActive()) { gotFloat = true; }

			}
			this.SyncFormIcon(gotFloat, false);
		}
		#endregion
		internal void FocusTabs()
		{
			tc.Focus();
		}
		internal bool ProcessKey(Keys kd)
		{
			// Returns true only when KeyRouter sets Handled. With no router, the key falls through
			// to the host form's default handling.
			KeyEventArgs kea = new KeyEventArgs(kd);
			if (KeyRouter != null)
			{
				KeyRouter(this, kea);
			}
			return kea.Handled;
		}
		private void tabControl_MouseDown(object sender, MouseEventArgs e)
		{
			if (JTC != null) return;
			this.csmb = -1;
			if (e.Button == MouseButtons.XButton1)
			{
				SelectPreviousPage();
			}
			else if (e.Button == MouseButtons.XButton2)
			{
				SelectNextPage();
			}
			else if (e.Button == MouseButtons.Left)
			{
				// Exact equality means Shift+Ctrl together counts as a plain drag (0).
				if (Control.ModifierKeys == Keys.Shift)
				{
					csmb = 1;
				}
				else if (Control.ModifierKeys == Keys.Control)
				{
					csmb = 2;
				}
				else
				{
					csmb = 0;
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				for (int i = 0; i < tc.TabCount; i++)
				{
					if (tc.GetTabRect(i).Contains(e.X, e.Y))
					{
						// Indexing pages by tab index relies on both lists sharing one order. Free
						// is checked for floating groups and Dock for docked ones. Free is
						// disabled for the lone page of a group without auto-hide.
						this.ctabItem = (TabPageHost)pages[i];
						if (hostForm != null)
						{
							cmc_i4.Checked = true;
							cmc_i3.Checked = false;
						}
						else
						{
							cmc_i4.Checked = false;
							cmc_i3.Checked = true;
						}
						if (GetAutoHide() || pages.Count > 1)
						{
							cmc_i4.Enabled = true;
						}
						else
						{
							cmc_i4.Enabled = false;
						}

						cmc.Show(tc, new Point(e.X, e.Y));
						break;
					}
				}
			}
			// Plain and Shift drags need auto-hide or more than one tab. A Ctrl drag needs an edge
			// dock. Right and X buttons leave csmb at -1 or 0 without arming when the conditions
			// fail.
			if ((csmb == 0 || csmb == 1) && (si || tc.TabCount > 1) ||
				(csmb== 2 && this.Dock != DockStyle.Fill && this.Dock != DockStyle.None))
			{
				cstp = GetSelectedPage();
				if (cstp != null)
				{
					JTC = this;
					lcesec = 0;
					lcrMousePos = Control.MousePosition;
					// The move handler is attached only for this drag and detached in
					// tabControl_MouseUp.
					JTC.tc.MouseMove += new MouseEventHandler(tabControl_MouseMove);
				}
			}
		}

		/// <summary>
		/// Past the drag size the targets are taken: every visible group (index i is instances[i]),
		/// or for a ctrl-drag this edge and the opposite one. The frame under the mouse is drawn,
		/// or, away from all targets, a frame of this control's size at the mouse.
		/// </summary>
		private void tabControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (JTC == null || cstp == null) return;
			Point mp = Control.MousePosition;
			if (lcesec == 0)
			{
				Size ds = SystemInformation.DragSize;
				// The mouse must move more than half the system drag size along an axis. With a
				// 4×4 drag size, that means more than 2 pixels.
				if (Math.Abs(mp.X - lcrMousePos.X) <= ds.Width / 2 && Math.Abs(mp.Y - lcrMousePos.Y) <= ds.Height / 2) return;
				lcesec = 1;
				Point o = this.PointToScreen(Point.Empty);
				ldm = new Point(lcrMousePos.X - o.X, lcrMousePos.Y - o.Y);
				if (csmb == 2)
				{
					Rectangle b = this.Bounds;
					Size ps = this.Parent.ClientSize;
					Rectangle f = b;
					// The opposite-edge frame keeps this control's size. Docked left at width 200
					// in an 800-wide parent, it starts at X 600.
					if (this.Dock == DockStyle.Left) { f.X = ps.Width - b.Width; }
					else if (this.Dock == DockStyle.Right) { f.X = 0; }
					else if (this.Dock == DockStyle.Top) { f.Y = ps.Height - b.Height; }
					else if (this.Dock == DockStyle.Bottom) { f.Y = 0; }
					armb2 = new Rectangle[] { this.Parent.RectangleToScreen(b), this.Parent.RectangleToScreen(f) };
					armb = armb2;
				}
				else
				{
					armb = new Rectangle[instances.Count];
					armb2 = new Rectangle[instances.Count];
					for (int i = 0; i < instances.Count; i++)
					{
						DockableTabControl d = (DockableTabControl)instances[i];
						// Hidden groups keep Rectangle.Empty, which contains no point, so they are
						// never targets.
						if (d.Visible)
						{
							armb[i] = armb2[i] = d.RectangleToScreen(d.ClientRectangle);
						}
					}
				}
			}
			if (mp == oldPos) return;
			oldPos = mp;
			Rectangle nr = Rectangle.Empty;
			for (int i = 0; i < armb.Length; i++)
			{
				if (armb[i].Contains(mp)) { nr = armb2[i]; break; }
			}
			// A Ctrl drag away from both edges draws no frame.
			if (nr == Rectangle.Empty && csmb != 2)
			{
				nr = new Rectangle(mp.X - ldm.X, mp.Y - ldm.Y, this.Width, this.Height);
			}
			if (nr != curRect)
			{
				// The old frame is erased before the new one is drawn, so at most one frame is on
				// screen.
				if (curRect != Rectangle.Empty) ControlPaint.DrawReversibleFrame(curRect, Color.Black, FrameStyle.Thick);
				curRect = nr;
				if (curRect != Rectangle.Empty) ControlPaint.DrawReversibleFrame(curRect, Color.Black, FrameStyle.Thick);
			}
		}

		private void tabControl_MouseUp(object sender, MouseEventArgs e)
		{
			// cai decides whether the selected page is activated at the end. A right click or any
			// page move clears it.
			bool cai = (e.Button != MouseButtons.Right);
			if (JTC != null)
			{
				JTC.tc.MouseMove -= new MouseEventHandler(tabControl_MouseMove);
				if (curRect != Rectangle.Empty)
				{
					ControlPaint.DrawReversibleFrame(curRect, Color.Black, FrameStyle.Thick);
					if (ContainsPage(cstp))
					{
						if (csmb == 2)
						{
							// Only a drop on the opposite-edge frame (index 1) flips the dock. A
							// drop on its own frame does nothing.
							if (armb2.Length == 2 && armb2[1] == curRect)
							{
								if (this.Dock == DockStyle.Right)
								{
									this.Dock = DockStyle.Left;
								}
								else if (this.Dock == DockStyle.Left)
								{
									this.Dock = DockStyle.Right;
								}
								else if (this.Dock == DockStyle.Top)
								{
									this.Dock = DockStyle.Bottom;
								}
								else if (this.Dock == DockStyle.Bottom)
								{
									this.Dock = DockStyle.Top;
								}
							}
						}
						else
						{
							bool ddu = false;
							int i, iii;
							for (i = 0, iii = armb.Length; i < iii; i++)
							{
								if (armb2[i] == curRect)
								{
									// A drop on this group's own frame counts as handled (ddu) and
									// moves nothing.
									if (i < instances.Count)
									{
										DockableTabControl of = (DockableTabControl)instances[i];
										if (of != this)
										{
											if (csmb == 1)
											{
												ArrayList otabs = new ArrayList();
												otabs.AddRange(pages);
												bool got = false;
												// Shift moves every page. Without auto-hide, the
												// first page stays behind so this group keeps one.
												foreach (TabPageHost do1 in otabs)
												{
													if (!si && !got)
													{
														got = true;
														continue;
													}
													cai = false;
													do1.AttachToGroup(of);
												}
												otabs.Clear();
												otabs = null;
											}
											else
											{
												cai = false;
												cstp.AttachToGroup(of);
											}
											of.SelectPage(cstp);
										}
									}
									ddu = true;
									break;
								}
							}
							if (!ddu)
							{
								// A floating window's only page is not popped out again.
								if ((hostForm == null) || pages.Count > 1)
								{
									if (csmb == 1)
									{
										ArrayList otabs = new ArrayList();
										otabs.AddRange(pages);
										DockableTabControl goo = null;
										bool excludeFirst = false;
										foreach (TabPageHost do1 in otabs)
										{
											// The first moved page creates the new floating group
											// through PopOut, and the rest attach to it.
											if (goo == null)
											{
												if (!si && !excludeFirst)
												{
													excludeFirst = true;
													continue;
												}
												cai = false;
												goo = do1.PopOut(curRect.Location, curRect.Size);
											}
											else
											{
												cai = false;
												do1.AttachToGroup(goo);
											}
										}
										otabs.Clear();
										otabs = null;
										if (goo != null)
										{
											goo.SelectPage(cstp);
										}
									}
									else
									{
										cai = false;
										cstp.PopOut(curRect.Location, curRect.Size);
									}
								}
							}
						}
					}
					curRect = Rectangle.Empty;
				}
				// All drag state is reset whether or not anything moved.
				JTC = null;
				cstp = null;
				lcesec = 0;
				lcrMousePos = Point.Empty;
				if (oldPos != Point.Empty)
				{
					ldm = Point.Empty;
					oldPos = Point.Empty;
				}
				if (armb != null) { armb = null; }
				if (armb2 != null) { armb2 = null; }
			}
			if (cai)
			{
				ActivateCurrentPage();
			}
		}
		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!isSwitchingTabs)
			{
				// History only shifts when the old tab is still present and differs from rts[1].
				// Removed tabs never become the previous one.
				if (rts[0] != null && tc.TabPages.Contains(rts[0]) && rts[1] != rts[0]) { rts[1] = rts[0]; }
				rts[0] = tc.SelectedTab;
				ActivateCurrentPage();
			}
		}
		private void tabControl_Resize(object sender, EventArgs e)
		{
			// Grows only the too-small dimension back to the minimum, and not while the form is
			// minimized. With a minimum of 80×75, a 60×100 tab control becomes 80×100.
			if (tc.Width < ttcbtnS.Width || tc.Height < ttcbtnS.Height)
			{
				Form f = this.FindForm();
				if (f == null || f.WindowState != FormWindowState.Minimized)
				{
					if (tc.Width < ttcbtnS.Width && tc.Height >= ttcbtnS.Height)
					{
						tc.Width = ttcbtnS.Width;
					}
					else if (tc.Width >= ttcbtnS.Width && tc.Height < ttcbtnS.Height)
					{
						tc.Height = ttcbtnS.Height;
					}
					else if (tc.Width < ttcbtnS.Width && tc.Height < ttcbtnS.Height)
					{
						tc.Size = ttcbtnS;
					}
				}
			}
		}
		private void tabControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (KeyRouter != null)
			{
				KeyRouter(this, e);
			}
		}
		private void cmc_Item_Click(object sender, EventArgs e)
		{
			// The clicked tab may have left this group since the menu opened, so the click is then
			// ignored.
			if (this.ctabItem == null || !ContainsPage(this.ctabItem)) { return; }
			if (sender.Equals(this.cmc_i1))
			{
				if (this.ctabItem.CloseRequested != null)
				{
					this.ctabItem.CloseRequested.Invoke(this.ctabItem, e);
					ActivateCurrentPage();
				}
			}
			else if (sender.Equals(this.cmc_i4))
			{
				// Repeats the rule that enabled Free, so a lone page of a group without auto-hide
				// stays.
				if (GetAutoHide() || pages.Count > 1)
				{
					this.ctabItem.PopOutAtHost();
				}
			}
			else if (sender.Equals(this.cmc_i3))
			{
				// Dock only acts for a page in a floating window.
				if (hostForm != null)
				{
					this.ctabItem.Activate();
				}
			}
		}
	}
}
