/*
 * A user control that sits inside a WinForms TabPage and hosts one client control under a title
 * strip made of a label and a close button, while tracking which DockableTabControl group the tab
 * lives in. Two strings are kept apart: the title (tabText) is the tab caption, and Text
 * (toolTipText) fills the label and becomes the tab's tooltip only when it differs from the title.
 * The flags is_selected, is_protected and isHighlighted decide, in UpdateImageIndex, which of
 * three image indexes the TabPage shows; each change also syncs the icon or text of a floating
 * group's DockHostForm. AttachToGroup, PopOut and Activate move the tab between groups, creating a
 * new floating DockHostForm when no existing group fits. Dispose clears the events, releases the
 * client control, leaves the group and disposes the TabPage.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel;

namespace CALVOLIO
{
    internal class TabPageHost : UserControl
    {
        // Public members
        internal Button closeButton;
        internal Label titleLabel;

        // Public variables
        internal bool isDisposed = false;
        /// <summary>
        /// While true, SetHostPage ignores a null page, so the TabPage survives the detach step
        /// inside AttachToGroup.
        /// </summary>
        internal bool isAttaching = false;

        /// <summary>
        /// primaryGroup and secondaryGroup are candidate destinations that GetActiveGroup chooses
        /// between; currentGroup is the group holding the tab now. Each counts only while
        /// DockableTabControl still has it registered.
        /// </summary>
        public DockableTabControl primaryGroup;
        public DockableTabControl secondaryGroup;
        public DockableTabControl currentGroup;

        // Private variables
        private const int bar_height = 23;
        private const int tabpage_border = 4;

        private TabPage page = null;
        /// <summary>
        /// -1 means unset; UpdateImageIndex then falls back to the next index in its chain.
        /// </summary>
        private int image_index = -1;
        private int image_selected_index = -1;
        private int image_button_index = -1;
        private ImageList imagebutton;
        private Panel pn_text;

        /// <summary>
        /// toolTipText backs the Text property and tabText backs GetTitle/SetTitle; the two are
        /// compared to decide whether the tooltip is shown.
        /// </summary>
        private string toolTipText = null;
        private string tabText = null;
        private ImageIndexSelector imageSelector = null;
        private Color backcolor = System.Drawing.SystemColors.Control;
        private Color forecolor = Color.Black;
        private Font textfont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));

        private System.ComponentModel.IContainer components;

        private bool is_selected = false;
        /// <summary>
        /// isHighlighted only takes effect while the tab is also pinned (is_protected), where it
        /// selects the pressed image.
        /// </summary>
        internal bool isHighlighted = false;
        private bool is_protected = false;

        /// <summary>
        /// Called by SelectImageIndex; with no selector that method returns 0.
        /// </summary>
        public delegate int ImageIndexSelector(TabPageHost tabpage);

        // Event methods
        public EventHandler CloseRequested = null;
        public EventHandler ImageIndexChanged = null;
        public EventHandler Deactivated = null;

        private Control control = null;

        /// <summary>
        /// noneImageIndex becomes the pressed-image index. InitializeComponent must run first
        /// because the Text setter writes titleLabel; the title is cached before Text is set so the
        /// setter can compare against it.
        /// </summary>
        public TabPageHost(ImageIndexSelector selector, int idx, int idx_s, int noneImageIndex, string title, string text, Control control)
        {
            InitializeComponent();
            closeButton.ImageList = imagebutton;
            closeButton.ImageIndex = 0;

            imageSelector = selector;
            image_index = idx;
            image_selected_index = idx_s;
            image_button_index = noneImageIndex;

            tabText = title;

            Text = text;

            if (control != null)
                HostControl(control);
        }

        /// <summary>
        /// The event fields are cleared first, so none of the teardown calls below can reach
        /// outside handlers. UnhostControl and SetHostPage still read currentGroup to call
        /// FocusTabs, and the client control is only removed, never disposed. The TabPage is
        /// disposed by SetHostPage(null).
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            isDisposed = true;

            if (CloseRequested != null)
                CloseRequested = null;

            if (ImageIndexChanged != null)
                ImageIndexChanged = null;

            if (Deactivated != null)
                Deactivated = null;

            // Dispose controls
            UnhostControl();
            DetachFromGroup();
            SetHostPage(null);

            // Dispose objects
            if (imageSelector != null)
                imageSelector = null;

            Tag = null;

            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

		#region codigo generado por el Diseñador de Windows Forms
        
        /// <summary> 
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent() 
        {
            components = new System.ComponentModel.Container();
            pn_text = new System.Windows.Forms.Panel();
            titleLabel = new System.Windows.Forms.Label();
            closeButton = new System.Windows.Forms.Button();
            imagebutton = new System.Windows.Forms.ImageList(this.components);
            pn_text.SuspendLayout();
            SuspendLayout();
            // 
            // pn_text
            // 
            pn_text.Controls.Add(titleLabel);
            pn_text.Controls.Add(closeButton);
            pn_text.Dock = System.Windows.Forms.DockStyle.Top;
            pn_text.Location = new System.Drawing.Point(0, 0);
            pn_text.Name = "pn_text";
            pn_text.Size = new System.Drawing.Size(128, 18);
            pn_text.TabIndex = 10;
            // 
            // lb_text
            // 
            titleLabel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right 
            | System.Windows.Forms.AnchorStyles.Top;
            titleLabel.BackColor = System.Drawing.SystemColors.Control;
            titleLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            titleLabel.ForeColor = System.Drawing.Color.Black;
            titleLabel.Location = new System.Drawing.Point(18, 1);
            titleLabel.Name = "lb_text";
            titleLabel.Size = new System.Drawing.Size(110, 16);
            titleLabel.TabIndex = 1;
            titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            titleLabel.UseMnemonic = false;
            titleLabel.FontChanged += new System.EventHandler(this.JTabPageText_FontChanged);
            titleLabel.MouseUp+= new MouseEventHandler(JTabPageText_mouse_up);
            titleLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.JTabPageText_mouse_down);
            // 
            // bt_close
            // 
            closeButton.BackColor = System.Drawing.SystemColors.Control;
            closeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            closeButton.ForeColor = System.Drawing.SystemColors.ControlText;
            closeButton.Location = new System.Drawing.Point(0, 1);
            closeButton.Name = "bt_close";
            closeButton.Size = new System.Drawing.Size(16, 16);
            closeButton.TabIndex = 0;
            closeButton.TabStop = false;
            closeButton.Click += new System.EventHandler(this.Close_JTabPage_Click);
            closeButton.MouseUp += new MouseEventHandler(JTabPageText_mouse_up);
            closeButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.JTabPageText_mouse_down);
            // 
            // imagebutton
            // 
            imagebutton.ImageSize = new System.Drawing.Size(11, 11);
            // Blank placeholder: the close-button art is missing.
            imagebutton.Images.Add(new System.Drawing.Bitmap(11, 11));
            imagebutton.TransparentColor = System.Drawing.Color.Silver;
            // 
            // JTabPage
            // 
            Controls.Add(pn_text);
            Name = "JTabPage";
            Size = new System.Drawing.Size(128, 96);
            Enter += new System.EventHandler(this.JTabPageText_Enter);
            pn_text.ResumeLayout(false);
            ResumeLayout(false);

        }
		#endregion
        #region Public Get/Set Methods
        /// <summary>
        /// A reference to a group that is no longer registered counts as no group.
        /// </summary>
        public bool HasPrimaryGroup()
        {
            if(primaryGroup != null && DockableTabControl.IsRegistered(primaryGroup))
                return true;
            return false;
        }

        public bool HasSecondaryGroup()
        {
            if(secondaryGroup != null && DockableTabControl.IsRegistered(secondaryGroup))
                return true;
            return false;
        }

        public bool HasCurrentGroup()
        {
            if(currentGroup != null && DockableTabControl.IsRegistered(currentGroup))
                return true;
            return false;
        }

        // Return the relevant group other than the current one
        public DockableTabControl GetActiveGroup()
        {
            if (HasSecondaryGroup())
            {
                if (!HasCurrentGroup() || secondaryGroup != currentGroup)
                    return secondaryGroup;
            } 
            
            if (HasPrimaryGroup())
            {
                if (!HasCurrentGroup() || primaryGroup != currentGroup)
                    return primaryGroup;
            }
            
            return null;
        }

        // Check if shown
        public bool IsFocusedInGroup()
        {
            // All four must hold: this form is active, the group is registered, this is its
            // selected page, and focus is inside this control.
            if (Form.ActiveForm == FindForm() && 
                HasCurrentGroup() && 
                currentGroup.GetSelectedPage() == this && 
                ContainsFocus)
            {
                return true;
            }

            return false;
        }

        // Check if this is the only page of its group
        public bool IsSoleTab()
        {
            if (HasCurrentGroup() && 
                currentGroup.pages.Count == 1 && 
                currentGroup.ContainsPage(this))
            {
                return true;
            }

            return false;
        }

        // Check if the page needs a group of its own
        public bool NeedsDetach()
        {
            // Examples: no group gives true; the sole page of a docked group (hostForm null) still
            // gives true if that group auto-hides; the sole page of a floating group gives false;
            // any group with 3 pages gives true.
            if (!HasCurrentGroup())
                return true;

            if (currentGroup.hostForm == null)
            {
                if (currentGroup.GetAutoHide() ||
                    !currentGroup.ContainsPage(this) || 
                    currentGroup.pages.Count > 1)
                {
                    return true;
                }
            }
            else
            {
                if (!currentGroup.ContainsPage(this) ||
                    currentGroup.pages.Count > 1)
                {
                    return true;
                }
            }

            return false;
        }

        // Check if the tabs should be hidden
        public bool ShouldHideTabs()
        {
            // Tabs stay visible for the sole page of a non-auto-hide group; otherwise they are
            // hidden only when GetActiveGroup has somewhere else to send the tab.
            if (HasCurrentGroup() && 
                !currentGroup.GetAutoHide() && 
                currentGroup.ContainsPage(this) && 
                currentGroup.pages.Count == 1)
            {
                return false;
            }
            else if (GetActiveGroup() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the current group is hosted in a DockHostForm (hostForm set); callers use
        /// this before syncing that form's icon or text.
        /// </summary>
        public bool IsInCurrentGroup()
        {
            if (HasCurrentGroup())
                return currentGroup.hostForm != null;

            return false;
        }

        public DockHostForm GetDetachedForm()
        {
            if (HasCurrentGroup())
                return currentGroup.hostForm;

            return null;
        }

        public TabPage GetHostPage()
        {
            return page;
        }

        /// <summary>
        /// Swapping pages disposes the old TabPage. A new page gets this control docked to fill it,
        /// a tooltip only when Text differs from the title, and its image index refreshed without
        /// raising ImageIndexChanged.
        /// </summary>
        public void SetHostPage(TabPage page)
        {
            if (!isAttaching || page != null)
            {
                if (this.page != null)
                {
                    if (HasCurrentGroup())
                        currentGroup.FocusTabs();

                    this.page.Controls.Remove(this);
                    this.page.Dispose();
                }

                this.page = page;
                if (page != null)
                {
                    this.page.Controls.Add(this);
                    this.Dock = DockStyle.Fill;
                    if (toolTipText != tabText)
                       this.page.ToolTipText = toolTipText;
                    this.UpdateImageIndex(false);
                }
            }
        }

        public int GetImageIndex()
        {
            return image_index;
        }

        /// <summary>
        /// These setters raise ImageIndexChanged only when the index actually shown on the TabPage
        /// changes.
        /// </summary>
        public void SetImageIndex(int idx)
        {
            image_index = idx;
            UpdateImageIndex(true);
        }

        public int GetFocusedImageIndex()
        {
            return image_selected_index;
        }

        public void SetFocusedImageIndex(int index)
        {
            image_selected_index = index;
            UpdateImageIndex(true);
        }

        public int GetPressedImageIndex()
        {
            return image_button_index;
        }

        public void SetPressedImageIndex(int index)
        {
            image_button_index = index;
            UpdateImageIndex(true);
        }

        /// <summary>
        /// The index the TabPage really shows, which can be the focused or pressed image; the base
        /// index is used while unhosted.
        /// </summary>
        public int GetEffectiveImageIndex()
        {
            if (page != null)
                return page.ImageIndex;
            else
                return image_index;
        }

        /// <summary>
        /// The getter returns the cached toolTipText. The setter always updates the label, and sets
        /// the tooltip to null when the value equals the title, so a tooltip never repeats the tab
        /// caption.
        /// </summary>
        public override string Text
        {
            get
            {
                return toolTipText;
            }
            set 
            {
                titleLabel.Text = value;

                if (page != null)
                {
                    if (value != tabText)
                        page.ToolTipText = value;
                    else
                        page.ToolTipText = null;
                }
            
                // Cache
                toolTipText = value;

                // Update window
                if (IsInCurrentGroup())
                    currentGroup.SyncFormTextForAll();
            }
        }

        public string GetTitle()
        {
            return tabText;
        }

        /// <summary>
        /// The tooltip is set from the cached Text, not from the new title: if the title "Log" is
        /// set while Text is "C:\run\log.txt", the tooltip shows the path; if they are equal, it is
        /// cleared.
        /// </summary>
        public void SetTitle(string text)
        {
            // Modify already visible page tab text and tool tip
            if (page != null)
            {
                // If there is not a valid tool tip then expose the tab text
                if (text != toolTipText)
                    page.ToolTipText = toolTipText;
                else
                    page.ToolTipText = null;

                page.Text = text;
            }

            // Cache
            tabText = text;
        }

        public int SelectImageIndex()
        {
            if (imageSelector != null)
                return imageSelector(this);
            else
                return 0;
        }

        public Color GetNormalBackColor()
        {
            return backcolor;
        }

        /// <summary>
        /// The label is only touched when the color changes; the cache drives later restores, such
        /// as the one in the mouse-up handler.
        /// </summary>
        public void SetNormalBackColor(Color color)
        {
            if (color != backcolor)
            {
                titleLabel.BackColor = color;

                // Modify cache
                backcolor = color;
            }
        }

        public Color GetNormalForeColor()
        {
            return forecolor;
        }

        public void SetNormalForeColor(Color color)
        {
            if (color != forecolor)
            {
                titleLabel.ForeColor = color;

                // Modify cache
                forecolor = color;
            }
        }

        public Font GetLabelFont()
        {
            return textfont;
        }

        public void SetLabelFont(Font font)
        {
            if (font != textfont)
            {
                titleLabel.Font = font;

                // Modify cache
                textfont = font;
            }
        }

        public bool GetIsActive()
        {
            return is_selected;
        }

        /// <summary>
        /// Turning on is ignored while the page is already focused in its group, and turning off
        /// also unpins. With icons loaded the floating form's icon is synced; otherwise only its
        /// text, and only when turning off.
        /// </summary>
        public void SetIsActive(bool value)
        {
            if (value != is_selected)
            {
                if (value)
                {
                    if (!IsFocusedInGroup()) is_selected = true;
                }
                else
                {
                    is_protected = false;
                    is_selected = false;
                }

                UpdateImageIndex(true);

                if (IsInCurrentGroup())
                {
                    if (DockableTabControl.iconsLoaded)
                        currentGroup.SyncFormIconForAll();
                    else if (!value)
                    {
                        currentGroup.SyncFormTextForAll();
                    }
                }
            }
        }

        public bool GetIsPinned()
        {
            return is_protected;
        }

        /// <summary>
        /// Pinning also marks the tab active and copies useAlternateIcon into isHighlighted, which
        /// decides whether UpdateImageIndex uses the pressed image. Like activation, it is ignored
        /// while the page is focused in its group.
        /// </summary>
        public void SetIsPinned(bool value)
        {
            if (value != is_protected)
            {
                if (value)
                {
                    if (!IsFocusedInGroup())
                    {
                        is_protected = true;
                        is_selected = true;
                        isHighlighted = DockableTabControl.useAlternateIcon;
                    }
                }
                else
                {
                    is_protected = false;
                }

                UpdateImageIndex(true);

                if (IsInCurrentGroup())
                {
                    if (DockableTabControl.iconsLoaded)
                        currentGroup.SyncFormIconForAll();
                    else
                        currentGroup.SyncFormTextForAll();
                }
            }
        }

        #endregion
        #region Public controls management
        /// <summary>
        /// Only the first control is hosted; later calls do nothing until UnhostControl. Being
        /// front-most also makes it dock after pn_text, so Fill takes the space below the title
        /// strip.
        /// </summary>
        public void HostControl(Control control)
        {
            if (this.control == null)
            {
                Controls.Add(control);
                // Focus does not care of Zorder, so bring it forwards
                control.BringToFront();

                control.Dock = DockStyle.Fill;
       
                this.control = control;
            }
        }

        /// <summary>
        /// Clears the slot so HostControl accepts a new control.
        /// </summary>
        public void UnhostControl()
        {
            if (this.control != null)
            {
                // Remove the control 
                // It can not be disposed here because it is loaded from external modules
                if (HasCurrentGroup())
                    currentGroup.FocusTabs();

                Controls.Remove(this.control);
                this.control = null;
            }

        }

        #endregion

        /// <summary>
        /// Priority is pinned-and-highlighted, then selected, then base. For example, pinned and
        /// highlighted with pressed -1, focused 5 and base 2 gives 5; selected with focused -1
        /// gives 2. With update false the change is silent.
        /// </summary>
        internal void UpdateImageIndex(bool update)
        {
            if (page == null)
                return;

            // Get the corresponding page image
            int idx = image_index;

            if (is_protected && isHighlighted)
            {
                idx = image_button_index;
                if (idx == -1) idx = image_selected_index;
                if (idx == -1) idx = image_index;
            }
            else if (is_selected)
            {
                idx = image_selected_index;
                if (idx == -1) idx = image_index;
            }

            // Update the image if it doesn't match
            if (page.ImageIndex != idx)
            {
                page.ImageIndex = idx;

                // Generate the event
                if (update && ImageIndexChanged != null)
                    ImageIndexChanged(this, new EventArgs());

            }
        }

        public void DetachFromGroup()
        {
            if (HasCurrentGroup())
                this.currentGroup.RemovePage(this);
        }

        /// <summary>
        /// The target is the given group if registered, else the previous group if it is still
        /// registered, else a new floating window via PopOutAtHost. isAttaching is set around the
        /// move so the detach step does not drop the TabPage.
        /// </summary>
        public void AttachToGroup(DockableTabControl parent)
        {
            if (parent == null || (DockableTabControl.IsRegistered(parent) == false &&
                HasCurrentGroup() &&
                this.currentGroup == parent))
            {
                return;
            }

            // Guardar variables temporales
            DockableTabControl oldparent = this.currentGroup;

            // Evitar envio de eventos de parada
            isAttaching = true;

            // Eliminar el tabpage
            DetachFromGroup();

            // Move from parent to parent
            if (DockableTabControl.IsRegistered(parent))
                parent.AddPage(this);
            else if (oldparent != null && DockableTabControl.IsRegistered(oldparent))
                oldparent.AddPage(this);
            else
                PopOutAtHost();

            // Permitir el envio de eventos de parada
            isAttaching = false;
        }

        /// <summary>
        /// Returns the current group when NeedsDetach is false; otherwise builds a floating group
        /// whose client area matches size. Example: a parent 816x639 with client 800x600 gives
        /// border 8 and bar (639-600)/2 = 19 by integer division, so the form is placed at location
        /// minus (8,19) and sized (size.Width+16, size.Height+27).
        /// </summary>
        public DockableTabControl PopOut(Point location, Size size)
        {
            DockableTabControl window;
            if (NeedsDetach() == false)
                return this.currentGroup;

            window = new DockableTabControl();
            // Create the window formontask_form
            DockHostForm formontask_form = new DockHostForm(window);

            if (DockableTabControl.iconsLoaded)
                formontask_form.Icon = DockableTabControl.normalIcon;

            // Set properties of the new window
            Form parent_window = FindForm();
            // Fallback border and bar sizes used when the control is on no form.
            int width_border = 4;
            int toolBarHeight = bar_height;

            if (parent_window != null)
            {
                // TaskBar
                if (parent_window.ShowInTaskbar != formontask_form.ShowInTaskbar)
                    formontask_form.ShowInTaskbar = parent_window.ShowInTaskbar;

                if (parent_window.TopMost != formontask_form.TopMost)
                    formontask_form.TopMost = parent_window.TopMost;

                if (parent_window.TransparencyKey != formontask_form.TransparencyKey)
                    formontask_form.TransparencyKey = parent_window.TransparencyKey;

                if (parent_window.Opacity != formontask_form.Opacity)
                    formontask_form.Opacity = parent_window.Opacity;

                if (DockableTabControl.iconsLoaded == false && parent_window.Icon != formontask_form.Icon)
                    formontask_form.Icon = parent_window.Icon;

                width_border = (parent_window.Width - parent_window.ClientSize.Width) / 2;
                toolBarHeight = (parent_window.Height - parent_window.ClientSize.Height) / 2;
            }

            // If the current group is hidden let Windows place the formontask_form
            if (HasCurrentGroup() && this.currentGroup.Visible == false)
            {
                formontask_form.StartPosition = FormStartPosition.WindowsDefaultLocation;
                formontask_form.Size = new Size(this.currentGroup.Width + 2 * width_border, this.currentGroup.Height + toolBarHeight + width_border);
            }
            else
            {
                // Create at location otherwise
                formontask_form.StartPosition = FormStartPosition.Manual;
                formontask_form.Location = new Point(location.X - width_border, location.Y - toolBarHeight);
                formontask_form.Size = new Size(size.Width + 2 * width_border, size.Height + toolBarHeight + width_border);
            }

            // Minumum width and height for this form
            formontask_form.MinimumSize = new Size(window.GetMinimumSize().Width + 2 * width_border + 2, window.GetMinimumSize().Height + toolBarHeight + width_border + 2);

            // Format the window like its original one
            if (HasCurrentGroup())
            {
                // Just modify the changed stuff
                if (this.currentGroup.GetMultiline() != window.GetMultiline())
                    window.SetMultiline(this.currentGroup.GetMultiline());

                if (this.currentGroup.GetAlignment() != window.GetAlignment())
                    window.SetAlignment(this.currentGroup.GetAlignment());

                if (this.currentGroup.GetAppearance() != window.GetAppearance())
                    window.SetAppearance(this.currentGroup.GetAppearance());

                if (this.currentGroup.GetShowToolTips() != window.GetShowToolTips())
                    window.SetShowToolTips(this.currentGroup.GetShowToolTips());

                if (this.currentGroup.GetSizeMode() != window.GetSizeMode())
                    window.SetSizeMode(this.currentGroup.GetSizeMode());

                if (this.currentGroup.GetImageList() != window.GetImageList())
                    window.SetImageList(this.currentGroup.GetImageList());

                if (this.currentGroup.GetPadding() != window.GetPadding())
                    window.SetPadding(this.currentGroup.GetPadding());

                if (this.currentGroup.Font != window.Font)
                    window.Font = this.currentGroup.Font;

                if (this.currentGroup.GetHotTrack() != window.GetHotTrack())
                    window.SetHotTrack(this.currentGroup.GetHotTrack());

                if (this.currentGroup.GetKeepSorted() != window.GetKeepSorted())
                    window.SetKeepSorted(this.currentGroup.GetKeepSorted());

                if (this.currentGroup.GetMinimumSize() != window.GetMinimumSize())
                    window.SetMinimumSize(this.currentGroup.GetMinimumSize());

                if (this.currentGroup.ownerForm != window.ownerForm)
                    window.ownerForm = this.currentGroup.ownerForm;
            }

            // Move the page to the new window and select it
            AttachToGroup(window);
            window.SelectPage(this);

            // Title pass
            formontask_form.Text = Text;

            // Owner of the new window
            if (window.ownerForm != null)
                formontask_form.Owner = window.ownerForm;

            // Show the window
            if (parent_window == null || parent_window.Visible == true)
                formontask_form.Show();

            return window;
        }

        /// <summary>
        /// Pops out at the screen position and size of the current group, or of this control when
        /// it has no group.
        /// </summary>
        public void PopOutAtHost()
        {
            if (HasCurrentGroup())
                PopOut(this.currentGroup.PointToScreen(Point.Empty), this.currentGroup.Size);
            else
                PopOut(this.PointToScreen(Point.Empty), this.Size);
        }

        /// <summary>
        /// Another group is sought only if this is not the sole tab, or if its group auto-hides.
        /// ActivateAndFocus passes true, so when no other group is found it only leaves the current
        /// group.
        /// </summary>
        private void Activate(bool detach)
        {
            DockableTabControl window = null;

            // Get the window or actual window is in form
            if (IsSoleTab() == false || this.currentGroup.GetAutoHide())
                window = GetActiveGroup();

            // No window or form was another windows
            if (detach && window == null)
            {
                DetachFromGroup();
                return;
            }

            if (window != null)
            {
                AttachToGroup(window);
                window.SelectPage(this);
            }
        }

        public void Activate()
        {
            Activate(false);
        }

        public void ActivateAndFocus()
        {
            Activate(true);
        }

        /// <summary>
        /// Selects the page if it is not selected; if it already is, clears the active and pinned
        /// marks and focuses the hosted control.
        /// </summary>
        public void FocusTab()
        {
            if (HasCurrentGroup() && currentGroup.GetSelectedPage() != this)
            {
                currentGroup.SelectPage(this);
                return;
            }

            Deactivate(true);
        }

        /// <summary>
        /// A minimized form is restored to the DockHostForm's lastWindowState, else to a
        /// FormWindowState stored in form.Tag, else to Normal; Deactivate(false) first clears the
        /// tab's indicator. FocusTab runs whether or not the form changed.
        /// </summary>
        public void FocusHostForm()
        {
            // make sure the form is a top level window
            Form form = FindForm();
            if (form != null && Form.ActiveForm != form)
            {
                if (form.Visible == false)
                    form.Visible = true;

                if (form.WindowState == FormWindowState.Minimized)
                {
                    Deactivate(false);

                    if (IsInCurrentGroup() && form == GetDetachedForm())
                    {
                        form.WindowState = GetDetachedForm().lastWindowState;
                    }
                    else if (form.Tag != null && form.Tag is FormWindowState)
                    {
                        form.WindowState = (FormWindowState)form.Tag;
                    }
                    else
                    {
                        form.WindowState = FormWindowState.Normal;
                    }
                }
                else
                {
                    form.Activate();
                }
            }
            
            // Try to Select
            FocusTab();
        }

        /// <summary>
        /// Clears both flags at once, raises ImageIndexChanged if the image changes, then always
        /// syncs the floating form's text (and its icon when loaded) before raising Deactivated.
        /// </summary>
        public void Deactivate(bool focusControl)
        {
            is_selected = is_protected = false;

            UpdateImageIndex(true);

            if (IsInCurrentGroup())
            {
                if (DockableTabControl.iconsLoaded)
                    currentGroup.SyncFormIconForAll();
                currentGroup.SyncFormTextForAll();
            }

            if (focusControl && control != null && !control.ContainsFocus)
                control.Focus();

            RaiseDeactivated();
        }

        public void RaiseDeactivated()
        {
            if (Deactivated != null)
                Deactivated(this, new EventArgs());
        }

        public void SelectNext()
        {
            if (HasCurrentGroup())
                this.currentGroup.SelectNextPage();
        }

        public void SelectPrevious()
        {
            if (HasCurrentGroup())
                this.currentGroup.SelectPreviousPage();
        }

        private void Close_JTabPage_Click(object sender, EventArgs e)
        {
            // Generate close tabpage event
            if (CloseRequested != null)
                CloseRequested(this, e);
        }

        /// <summary>
        /// Size of the square close button: font height + 3, at least 16. A font height of 13 gives
        /// 16, a panel of 18 and a label at x=18; a height of 20 gives 23, a panel of 25 and the
        /// label moved to x=25 with width panel width - 25.
        /// </summary>
        private void JTabPageText_FontChanged(object sender, EventArgs e)
        {
            // Update close button size
            int ht = titleLabel.Font.Height + 3;
            if (ht < 16) ht = 16;
            if (pn_text.Height != ht + 2)
            {
                pn_text.Height = ht + 2;
                titleLabel.Left = ht + 2;
                titleLabel.Size = new Size(pn_text.Width - ht - 2, ht);
                closeButton.Size = new Size(ht, ht);
            }
        }

        /// <summary>
        /// XButton1 and XButton2 step to the previous and next page of the group. A left press on
        /// the label shows selection colors until mouse up.
        /// </summary>
        private void JTabPageText_mouse_down(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Capture back X1 and X2 buttons
            if (e.Button == MouseButtons.XButton1)
            {
              this.SelectPrevious();
              return;
            }
            else if (e.Button == MouseButtons.XButton2)
            {
                this.SelectNext();
                return;
            }

            // Emulate selection
            if (sender.Equals(titleLabel) && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Windows Blue
                titleLabel.BackColor = Color.FromArgb(10, 36, 106);
                titleLabel.ForeColor = Color.White;
            }
        }

        /// <summary>
        /// A left release on the label restores the cached colors and copies its text to the
        /// clipboard, keeping it after the process exits; clipboard errors are ignored. Any other
        /// non-X release, including on the close button, also ends here in Deactivate(true).
        /// </summary>
        private void JTabPageText_mouse_up(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Capture back X1 and X2 buttons
            if (e.Button == MouseButtons.XButton1 || e.Button == MouseButtons.XButton2)
                return;

            if (sender.Equals(titleLabel) && e.Button == MouseButtons.Left)
            {
                titleLabel.BackColor = backcolor;
                titleLabel.ForeColor = forecolor;

                try
                {
                    Clipboard.SetDataObject(titleLabel.Text, true);
                }
                catch
                {
                }
            }

            this.Deactivate(true);
        }

        /// <summary>
        /// Passes false so entering does not move focus into the hosted control.
        /// </summary>
        private void JTabPageText_Enter(object sender, System.EventArgs e)
        {
            // prevent keep the indicator enabled
            this.Deactivate(false);
        }
    }
}
