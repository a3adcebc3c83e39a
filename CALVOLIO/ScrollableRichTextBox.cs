/*
 * Shows a read-only, coloured text log with its own vertical scroll bar. A borderless rich text
 * box with no scroll bars sits inside a panel and is made as tall as its contents. Scrolling moves
 * the box's Top so the chosen line range shows through the panel. Appends go to the tracked end of
 * the text, and the oldest lines are dropped past a line or height limit. Contents-resize events,
 * or MeasureContents where they never fire, size the box, pin it to the bottom, and set the scroll
 * bar range in whole lines.
 */
namespace CALVOLIO
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Text;
	internal class ScrollableRichTextBox : UserControl
	{
		public override ContextMenu ContextMenu { get { return richText.ContextMenu; } set { base.ContextMenu = value; richText.ContextMenu = value; } }
		/// <summary>
		/// Clearing and re-appending lays the text out again in the new font, as one plain run.
		/// Resetting lineHeight lets the next measure take the new font's height.
		/// </summary>
		public override Font Font { get { return richText.Font; } set { base.Font = value; string x = richText.Text; richText.Font = value; lineHeight = 0; richText.Clear(); if(x!=null && x!="") {richText.AppendText(x);} } }
		public override Color BackColor { get { return richText.BackColor; } set { base.BackColor = value; panel.BackColor = value; richText.BackColor = value;} }
		public override Color ForeColor { get { return richText.ForeColor; } set { base.ForeColor = value; panel.ForeColor = value; richText.ForeColor = value;} }
		public override string Text {get{return richText.Text;}}
		public BorderStyle GetPanelBorderStyle() {return panel.BorderStyle;}
		public void SetPanelBorderStyle(BorderStyle value){panel.BorderStyle = value;}
		public int GetMaxLength() {return maxLines;}
		/// <summary>
		/// Clamps to 200..10000; for example 50 becomes 200 and 20000 becomes 10000.
		/// </summary>
		public void SetMaxLength(int value) {if (value<200) maxLines = 200;else if (value>10000) maxLines = 10000;else maxLines = value;}
		public int GetTextEnd () {return this.textEnd;}
		public int GetScrollValue() {if (scrollBar.Enabled) {return scrollBar.Value;}else {return 0;}}
		/// <summary>
		/// Scroll values count lines, with Maximum meaning the bottom is shown. With a 200px panel,
		/// a 500px box and 20px lines, Maximum is 16. Value 16 gives Top -300 and value 15 gives
		/// Top -280.
		/// </summary>
		public void ScrollTo(int value)
		{
			int x;Form f;
			if (scrollBar.Enabled) 
			{
				if (value<scrollBar.Minimum){x = scrollBar.Minimum;}
				else if(value>scrollBar.Maximum){x = scrollBar.Maximum;}
				else{x = value;}
				scrollBar.Value = x;
				if (richText.Height > panel.ClientSize.Height)
				{
					// Each step below Maximum lowers the box by one lineHeight from its
					// bottom-aligned position.
					x = panel.ClientSize.Height-richText.Height + (scrollBar.Maximum-x) * lineHeight;
					if (x!=richText.Top)
					{
						f = FindForm();
						if (f!=null && f.AllowTransparency) {richText.Visible = false;richText.Top = x;richText.Visible = true;}
						else {richText.Top = x;}
					}
				}
			}
		}
		public int GetScrollMinimum () 
		{
			if (scrollBar.Enabled) {return scrollBar.Minimum;}else {return 0;}
		}
		public int GetScrollMaximum () 
		{
			if (scrollBar.Enabled) {return scrollBar.Maximum;}else {return 0;}
		}
		public int GetVisibleLineCount () {if (scrollBar.Enabled && lineHeight!=0) {return panel.ClientSize.Height/lineHeight;}else {return 0;}}
		public Color GetSelectionColor () {return richText.SelectionColor;}
		public void SetSelectionColor(Color value)
		{
			if (richText.SelectionColor!=value) {richText.SelectionColor = value;}
		}
		public string GetSelectedText() {return richText.SelectedText;}
		public int GetSelectionLength() {return richText.SelectionLength;}
		public void SetSelectionLength(int value) {richText.SelectionLength = value;}
		public int GetSelectionStart() {return richText.SelectionStart;}
		public void SetSelectionStart(int value) {richText.SelectionStart = value;}
		public string GetWordAtSelection() {return GetWordAt(richText.SelectionStart);}
		public string[] GetLines() {return richText.Lines;}
		public int GetLineCount() {return lineCount;}

		public void SuspendTextLayout()
		{
			richText.SuspendLayout();
		}
		public void ResumeTextLayout(bool performLayout) 
		{
			richText.ResumeLayout(performLayout);
		} 
		public void ClearText () 
		{
			richText.Clear();this.textEnd = lineCount = 0;MeasureContents();
		}
		public void SelectRange (int start, int length) {richText.Select(start, length);}
		/// <summary>
		/// Always appends at textEnd, then puts back any caret or selection the user had, so
		/// reading or selecting elsewhere is not disturbed.
		/// </summary>
		public void AppendColoredText (Color color, string text)
		{
			if (text==null || text=="") {return;}
			richText.SuspendLayout();
			int x = richText.SelectionStart;int y = richText.SelectionLength;bool f = false;
			if (x!=this.textEnd || y!=0)
			{
				// The selection is remembered only when both parts are non-negative; otherwise the
				// caret is left at the end after the append.
				if (x>=0 && y>=0) {f = true;}
				richText.Select(this.textEnd, 0);
			}
			// Trimming starts once the line limit is passed or the box would grow beyond 32700
			// pixels high.
			if (lineCount>maxLines || richText.Height+lineHeight > 32700)
			{
				// Cuts through the first line break at or after a tenth of the text. With textEnd
				// 5000 and a break at 523, z becomes 524 and the first 524 characters go.
				int z = richText.Text.IndexOf('\n', this.textEnd/10);
				if (z!=-1)
				{
					z++;
					richText.Select(z, 1);Color l = richText.SelectionColor;
					// Characters 0..z are replaced by the one at z, so the first kept character is
					// rewritten. Its colour, read just before, is restored on the next line.
					richText.Select(0, z+1);richText.SelectedText = richText.Text[z].ToString();
					richText.Select(0, 1);richText.SelectionColor = l;
					// Recounted from the real contents, since the cut length is not tracked
					// otherwise.
					this.textEnd = (richText.Text==null?0:richText.TextLength);
					lineCount = richText.Lines.Length;
					if (f)
					{
						// A saved selection moves back by the removed length. One that began
						// inside the removed part becomes a caret at 0.
						if (z<=x) {x-= z;}else {x = 0;y = 0;}
					}
					// The append goes at the end in the requested colour either way.
					richText.Select(this.textEnd, 0);
				}
			} 
			richText.SelectionColor = color;
			richText.AppendText(text);
			if (f) {richText.Select(x, y);}
			richText.ResumeLayout(false);
			this.textEnd+=text.Length;
			// Counts only '\n', so lineCount grows by the line breaks in the text.
			foreach(char chr in text)
			{
				if (chr=='\n') {lineCount++;}
			}			MeasureContents();
		}
		/// <summary>
		/// Line breaks become CRLF for the clipboard, and trailing breaks are dropped: "a\nb\n"
		/// copies as "a\r\nb". Any clipboard failure is ignored.
		/// </summary>
		public void CopySelection ()
		{
			if (richText.SelectionLength>0)
			{
				try
				{
					string x;
					if (!richText.SelectedText.EndsWith("\n")) {x = richText.SelectedText.Replace("\n","\r\n");}
					else {x = richText.SelectedText.TrimEnd('\n').Replace("\n","\r\n");}
					Clipboard.SetDataObject(x, true);
				}
				catch{}
			}
		}
		public bool FindText (string s, bool icase, bool down) 
		{
			int x = richText.SelectionStart;
			int y = richText.SelectionLength;
			int z;
			string w;

			// A null pattern repeats the last search with its stored case and direction. A new
			// pattern replaces them.
			if (s==null) {if (lastSearch==null) {return false;}else {s = lastSearch;icase = lastIgnoreCase;down = lastSearchDown;}}
			else {lastSearch = s;lastIgnoreCase = icase;lastSearchDown = down;}
			if (icase) {s = s.ToLower();w = richText.Text.ToLower();}
			else {w = richText.Text;}
			if (down)
			{
				// Searching down starts right after the current selection, so a repeat moves past
				// the match it just selected.
				if (x>=0 && y>=0) {y+=x;}else {y = 0;}
				z = w.IndexOf(s, y);
				if (z==-1)
				{
					// Wraps to the start only when the caret is not already at 0. A wrapped match
					// equal to the selection start counts as not found.
					if (x>0)
					{
						z = w.IndexOf(s);
						if (z==-1 || z==x) {return false;}
					}else {return false;}
				}
			}
			else
			{
				z = w.Length;
				// Searching up starts just before the selection start when that leaves room for
				// the pattern, else from the end of the text.
				if (x>0 && y>=0 && x>=s.Length && x<=z) {y = x-1;}else {y = z;}
				z = w.LastIndexOf(s, y);
				if (z==-1)
				{
					if (x>0)
					{
						z = w.LastIndexOf(s);
						if (z==-1 || z==x) {return false;}
					}else {return false;}
				}
			}
			Point p = richText.GetPositionFromCharIndex(z);
			if (lineHeight!=0)
			{
				// Scrolls only when the match's line lies partly outside the panel. The target is
				// the match's line index, p.Y divided by lineHeight, capped at Maximum.
				if (richText.Top + p.Y<0 || richText.Top + p.Y + lineHeight > panel.ClientSize.Height)
				{
					x = GetScrollMinimum() + p.Y/lineHeight;
					if (x > this.GetScrollMaximum()) {x = this.GetScrollMaximum();}
					this.ScrollTo(x);
				}
			}
			richText.Select(z,s.Length);
			return true;
		}
		/// <summary>
		/// Words are cut at spaces, line breaks and quotes. An opening parenthesis ends a word only
		/// on the left, a closing one only on the right. In "foo(bar)" a position on 'b' gives
		/// "bar", and a position on 'f' gives "foo(bar".
		/// </summary>
		public string GetWordAt (int x)
		{
			char chr;
			StringBuilder s = new StringBuilder();
			string a = richText.Text;
			// Positions past the appended text are pulled onto its last character. An empty text
			// returns "".
			if (x>=this.textEnd) {x = this.textEnd -1;}
			if (x<0) {return "";}
			// Steps back off separators first, so a position between words picks up the word
			// before it.
			while (x>0)
			{
				chr = a[x];
				if (chr==' ' || chr=='\n' || chr=='"' || chr=='\'' || chr=='(') {x--;}
				else {break;}
			}
			while (x>0)
			{
				chr = a[x-1];
				if (chr==' ' || chr=='\n' || chr=='"' || chr=='\'' || chr=='(') {break;}
				x--;
			}
			while (x<this.textEnd)
			{
				chr = a[x];
				if (chr==' ' || chr=='\n' || chr=='"' || chr=='\'' || chr==')') {break;}
				else {s.Append(chr);}
				x++;
			}
			return s.ToString();
		}
		public string GetWordAtPoint (Point point) {return GetWordAt( richText.GetCharIndexFromPosition( richText.PointToClient(point) ) );}
		/// <summary>
		/// A page is the number of whole lines that fit in the panel.
		/// </summary>
		public void PageUp () {if (scrollBar.Enabled && lineHeight!=0) {this.ScrollTo(GetScrollValue()-panel.ClientSize.Height/lineHeight);}}
		public void PageDown () {if (scrollBar.Enabled && lineHeight!=0) {this.ScrollTo(GetScrollValue()+panel.ClientSize.Height/lineHeight);}}
		private int maxLines = 500;
		/// <summary>
		/// Zero means not yet measured; every division by it is guarded by this.
		/// </summary>
		private int lineHeight = 0;
		/// <summary>
		/// Zero means no reference point yet for drag scrolling.
		/// </summary>
		private int lastDragY = 0;
		private int lineCount = 0;
		/// <summary>
		/// End of the appended text, used as the insertion point for every append.
		/// </summary>
		private int textEnd = 0;
		private string lastSearch = null;
		private bool lastIgnoreCase = true;
		private bool lastSearchDown = true;
		private bool dragging = false;
		/// <summary>
		/// Set on the first real ContentsResized event; MeasureContents does nothing after that.
		/// </summary>
		private bool contentsResizedRaised = false;
		// Mono's RichTextBox raises no ContentsResized, so there the height of the text is
		// measured and handed to the same handler.
		private void MeasureContents ()
		{
			if (contentsResizedRaised) {return;}
			if (lineHeight==0) {lineHeight = richText.Font.Height;}
			// The height is the distance from the first to the last character plus one line:
			// positions 0 and 380 with 20px lines give 400.
			RichTextContentsResized(null, new ContentsResizedEventArgs(new Rectangle(0, 0, richText.Width, richText.GetPositionFromCharIndex(richText.TextLength).Y-richText.GetPositionFromCharIndex(0).Y+lineHeight)));
		}
		/// <summary>
		/// Keeps the box as wide as the panel minus the scroll bar. The null-argument call then
		/// reruns only the scroll and position update.
		/// </summary>
		private void PanelResize (object sender, EventArgs e) 
		{
			int x;
			if (panel.ClientSize.Width>=scrollBar.Width) 
			{
				x = panel.ClientSize.Width-scrollBar.Width;
				if ( richText.Width!= x) {richText.Width = x;}
				MeasureContents();
				RichTextContentsResized(null,null);
			}
		}
		private void RichTextContentsResized (object sender, ContentsResizedEventArgs e) 
		{
			int x,y;bool f;
			// A null sender marks an internal call, so only real events set the flag.
			if (sender!=null) {contentsResizedRaised = true;}
			if (e!=null)
			{
				if (richText.Height!=e.NewRectangle.Height && panel.ClientSize.Width>=scrollBar.Width && richText.Width!= panel.ClientSize.Width-scrollBar.Width)
				{
					richText.Size = new Size(panel.ClientSize.Width-scrollBar.Width, e.NewRectangle.Height);
				}
				else if (richText.Height!=e.NewRectangle.Height) 
				{
					richText.Height = e.NewRectangle.Height;
				}
				else if ( panel.ClientSize.Width>=scrollBar.Width)
				{
					if (richText.Width!= panel.ClientSize.Width-scrollBar.Width) {richText.Width = panel.ClientSize.Width-scrollBar.Width;}
				}
				// When the line height is still unknown it is taken from the first measured
				// height, when the text is one line.
				if (lineHeight==0) {lineHeight = richText.Height;}
			}
			if (lineHeight!=0)
			{
				if (richText.Height > panel.ClientSize.Height)
				{
					// Keeps the view pinned to the bottom as text grows, unless the user has
					// scrolled up.
					if (!scrollBar.Enabled || scrollBar.Value==scrollBar.Maximum)
					{
						x = panel.ClientSize.Height-richText.Height;
						if (richText.Top!=x) {richText.Top = x;}
					}
					// The range in lines: a 500px box in a 200px panel with 20px lines gives
					// Maximum 16.
					y = 1 + (richText.Height - panel.ClientSize.Height)/lineHeight;
					if (!scrollBar.Enabled)
					{
						scrollBar.SuspendLayout();
						scrollBar.Maximum = y;
						scrollBar.Minimum = 0;
						scrollBar.LargeChange = 1;
						scrollBar.SmallChange = 1;
						scrollBar.Value = scrollBar.Maximum;
						scrollBar.Enabled = true;
						scrollBar.ResumeLayout();
						return;
					}
					else if (scrollBar.Maximum!=y)
					{
						f = false;
						if (scrollBar.Value==scrollBar.Maximum) {f = true;}
						scrollBar.Maximum = y;
						if (f) {scrollBar.Value = scrollBar.Maximum;}
						return;
					}
					return;
				}
			}
			// Reached when the text fits: the box's bottom meets the panel's bottom, for example
			// Top 140 for 60px of text in 200px. Scrolling is then turned off.
			x = panel.ClientSize.Height-richText.Height;
			if (richText.Top!=x) {richText.Top = x;}
			if (scrollBar.Enabled) {scrollBar.Enabled = false;}
		}
		private void ScrollBarScroll (object sender, ScrollEventArgs e)
		{
			// Paging goes through PageUp/PageDown, and the result is written back into NewValue so
			// the bar shows the same position.
			if (e.Type==ScrollEventType.EndScroll ||  e.Type==ScrollEventType.ThumbPosition) {return;}
			if (e.Type==ScrollEventType.LargeDecrement) {this.PageUp();e.NewValue=this.GetScrollValue();}
			else if (e.Type==ScrollEventType.LargeIncrement) {this.PageDown();e.NewValue=this.GetScrollValue();}
			else {this.ScrollTo(e.NewValue);}
		}
		/// <summary>
		/// Ends drag tracking on a left release over the text, then raises this control's own
		/// MouseUp.
		/// </summary>
		private void ForwardMouseUp (object sender,MouseEventArgs e)
		{
			if (dragging && sender.Equals(richText) && e.Button==MouseButtons.Left)
			{
				richText.MouseMove -= new MouseEventHandler(this.DragMouseMove);dragging = false;
			}
			this.OnMouseUp(e);lastDragY = 0;
		}
		/// <summary>
		/// While a left-drag selection runs, moving above or below the visible lines scrolls by one
		/// line. A further step needs the pointer to travel more than one line height.
		/// </summary>
		private void DragMouseMove (object sender,MouseEventArgs e)
		{
			if (!dragging || e.Button==MouseButtons.None)
			{
				richText.MouseMove -= new MouseEventHandler(this.DragMouseMove);dragging = false;return;
			}
			if (richText.Height > panel.ClientSize.Height && lineHeight!=0)
			{
				// In box coordinates the visible top is
				// rtHeight-(Maximum-Value)*lineHeight-panelHeight. The visible bottom is that plus
				// the panel height.
				if (e.Y<richText.Height-(scrollBar.Maximum-scrollBar.Value)*lineHeight-panel.ClientSize.Height)
				{
					if (lastDragY==0 || (e.Y<lastDragY && lastDragY-e.Y > lineHeight))
					{
						lastDragY = e.Y;this.ScrollTo(this.GetScrollValue()-1);
					}
					else if (e.Y>lastDragY) {lastDragY = e.Y;}
				}
				else if (e.Y>richText.Height-(scrollBar.Maximum-scrollBar.Value)*lineHeight)
				{
					if (lastDragY==0 || (e.Y>lastDragY && e.Y-lastDragY > lineHeight))
					{
						lastDragY = e.Y;this.ScrollTo(this.GetScrollValue()+1);
					}
					else if (e.Y<lastDragY) {lastDragY = e.Y;}
				}
			}
		}
		private void ForwardMouseDown (object sender,MouseEventArgs e)
		{
			// A click on the bare panel clears the selection. A right or double click on the text
			// puts a caret at the clicked character.
			if (sender.Equals(panel)) {richText.Select(0,0);}
			else if (sender.Equals(richText))
			{
				if (e.Button==MouseButtons.Right || e.Clicks==2) {richText.Select(richText.GetCharIndexFromPosition(new Point(e.X,e.Y)), 0);}
				else if (!dragging && e.Button==MouseButtons.Left)
				{
					// MouseMove is hooked only for the length of a drag, and unhooked on release
					// or when no button is held.
					richText.MouseMove += new MouseEventHandler(this.DragMouseMove);dragging = true;
				}
			}
			this.OnMouseDown(e);
		}
		private void ForwardKeyDown (object sender,KeyEventArgs e) {this.OnKeyDown(e);}
		private void ForwardMouseWheel (object sender,MouseEventArgs e) {this.OnMouseWheel(e);}
		private void ForwardMouseHover (object sender,EventArgs e) {this.OnMouseHover(e);}

		private IContainer components = null;
		private RichTextBox richText;
		private VScrollBar scrollBar;
		private Panel panel;
        
		protected override void Dispose(bool disposing) 
		{
			// Tag is cleared before the base disposal.
			Tag = null;
			if (disposing && components!=null) {components.Dispose();} base.Dispose(disposing);
		}
		/// <summary>
		/// The text box sits in the panel beside the right-docked scroll bar. Its own scroll bars
		/// are off, so all scrolling runs through the handlers wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.richText = new RichTextBox();
			this.scrollBar = new VScrollBar();
			this.panel = new Panel();
			this.panel.SuspendLayout();
			
			this.SuspendTextLayout();
			// rt
			this.richText.BackColor = Color.White;
			this.richText.BorderStyle = BorderStyle.None;
			this.richText.Cursor = Cursors.Default;
			this.richText.DetectUrls = false;
			this.richText.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.richText.ForeColor = Color.Black;
			this.richText.HideSelection = false;
			this.richText.Location = new Point(0, 208);
			this.richText.Name = "rt";
			this.richText.ReadOnly = true;
			this.richText.ScrollBars = RichTextBoxScrollBars.None;
			this.richText.Size = new Size(352, 16);
			this.richText.TabIndex = 0;
			this.richText.TabStop = false;
			this.richText.Text = "";
			this.richText.KeyDown += new KeyEventHandler(this.ForwardKeyDown);
			this.richText.MouseDown += new MouseEventHandler(this.ForwardMouseDown);
			this.richText.ContentsResized += new ContentsResizedEventHandler(this.RichTextContentsResized);
			this.richText.MouseHover += new EventHandler(this.ForwardMouseHover);
			this.richText.MouseWheel += new MouseEventHandler(this.ForwardMouseWheel);
			this.richText.MouseUp += new MouseEventHandler(this.ForwardMouseUp);
			// sb
			this.scrollBar.Dock = DockStyle.Right;
			this.scrollBar.Enabled = false;
			this.scrollBar.Location = new Point(348, 0);
			this.scrollBar.Name = "sb";
			this.scrollBar.Size = new Size(16, 228);
			this.scrollBar.TabIndex = 1;
			this.scrollBar.Scroll += new ScrollEventHandler(this.ScrollBarScroll);
			// pn
			this.panel.BorderStyle = BorderStyle.Fixed3D;
			this.panel.Controls.AddRange(new Control[] {
														this.scrollBar,
														this.richText});
			this.panel.Dock = DockStyle.Fill;
			this.panel.Name = "pn";
			this.panel.Size = new Size(368, 232);
			this.panel.TabIndex = 2;
			this.panel.Resize += new EventHandler(this.PanelResize);
			this.panel.MouseUp += new MouseEventHandler(this.ForwardMouseUp);
			this.panel.KeyDown += new KeyEventHandler(this.ForwardKeyDown);
			this.panel.MouseWheel += new MouseEventHandler(this.ForwardMouseWheel);
			this.panel.MouseDown += new MouseEventHandler(this.ForwardMouseDown);
			// JRichTextBox
			this.BackColor = Color.White;
			this.Controls.AddRange(new Control[] {this.panel});
			this.ForeColor = Color.Black;
			this.Name = "JRichTextBox";
			this.Size = new Size(368, 232);

			this.panel.ResumeLayout(false);this.ResumeTextLayout(false);
		}
		public ScrollableRichTextBox()
		{
			this.InitializeComponent();
			lineHeight = 0;lastDragY = 0; lineCount = 0;this.textEnd = 0;lastSearch = null;lastIgnoreCase = true;lastSearchDown = true;dragging = false; 
		}
	}
}
