/*
 * Hosts one registered DockableTabControl as a floating window. The control fills the form, gets
 * Alt+digit keys first, and has all its pages closed and is disposed when the form closes. A null
 * or unregistered control leaves FTC null, and then no form events are wired.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CALVOLIO;

namespace CALVOLIO
{
	class DockHostForm : Form
	{
		DockableTabControl FTC = null;
		internal System.Windows.Forms.FormWindowState lastWindowState = FormWindowState.Normal;
		public DockHostForm(DockableTabControl FTC)
		{
			if (FTC != null && DockableTabControl.IsRegistered(FTC))
			{
				this.FTC = FTC; //Set FTC

				this.Controls.Add(FTC); FTC.Dock = DockStyle.Fill; FTC.hostForm = this;
				//Set Form events
				this.Closing += new System.ComponentModel.CancelEventHandler(TCForm_Closing);
				this.Activated += new System.EventHandler(TCForm_Activated);
				this.Deactivate += new System.EventHandler(TCForm_Deactivate);
				this.Resize += new System.EventHandler(TCForm_Resize);
			}
		}
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (this.FTC != null)
			{
				switch (keyData)
				{
					case Keys.Alt | Keys.D0:
					case Keys.Alt | Keys.D1:
					case Keys.Alt | Keys.D2:
					case Keys.Alt | Keys.D3:
					case Keys.Alt | Keys.D4:
					case Keys.Alt | Keys.D5:
					case Keys.Alt | Keys.D6:
					case Keys.Alt | Keys.D7:
					case Keys.Alt | Keys.D8:
					case Keys.Alt | Keys.D9:
						// A handled Alt+digit key stops here. Unhandled ones, and every other key,
						// take the normal dialog-key path.
						if (this.FTC.ProcessKey(keyData)) { return true; }
						break;
				}
			}
			return base.ProcessDialogKey(keyData);
		}
		private void TCForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// This handler is only wired when FTC was set, so FTC is not null here. CloseAll sets
			// isDisposing, so emptying the control does not close this form a second time.
			this.FTC.CloseAll(); this.FTC.Dispose();
		}
		private void TCForm_Activated(object sender, System.EventArgs e)
		{
			if (this.FTC != null)
			{
				TabPageHost ft = FTC.GetSelectedPage();
				if (ft != null) { ft.RaiseDeactivated(); }
			}
		}
		private void TCForm_Deactivate(object sender, System.EventArgs e)
		{
			if (this.WindowState == FormWindowState.Minimized && !this.ShowInTaskbar) { this.Visible = false; }
		}
		private void TCForm_Resize(object sender, System.EventArgs e)
		{
			// Minimized is never stored, so lastWindowState keeps the state the window had before
			// it was minimized.
			if (this.WindowState != FormWindowState.Minimized && lastWindowState != this.WindowState)
			{
				lastWindowState = this.WindowState;
			}
		}
	}
}
