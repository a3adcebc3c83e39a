/*
 * Hosts an IrcControl that fills a Windows Forms window, with a menu, toolbar, status bar and thin
 * label strips around it. Main prepares per-user Logs, In and Out folders, builds the form, and
 * hands the menu, toolbar and status bar to the control's LoadConf before any message loop starts.
 * The form forwards Alt plus a digit key to the control and shows the top border labels only while
 * the toolbar is visible.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using CALVOLIO;

namespace IrcClient
{
	public class MainForm : System.Windows.Forms.Form
	{
		private CALVOLIO.IrcControl irc;
		private System.Windows.Forms.StatusBar sb_main;
		private System.Windows.Forms.ToolBar tb_main;
		private System.Windows.Forms.Label lb_border;
		private System.Windows.Forms.Label lb_margin;
		private System.Windows.Forms.Label lb_border2;
		private System.Windows.Forms.Label lb_margin2;
		private System.Windows.Forms.MainMenu mm_main;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		private void tb_main_VisibleChanged(object sender, System.EventArgs e)
		{
			if(sender == tb_main)
			{
				// lb_border and lb_margin start hidden along with the toolbar and then follow its
				// visibility, so hiding the toolbar also removes the top strips.
				lb_border.Visible = tb_main.Visible;
				lb_margin.Visible = tb_main.Visible;
			}
		}
		
		/// <summary>
		/// irc is added to Controls first because WinForms docks later-added controls first, so the
		/// Fill-docked control takes whatever space the Top-docked strips leave.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mm_main = new System.Windows.Forms.MainMenu();
			this.lb_border2 = new System.Windows.Forms.Label();
			this.lb_margin2 = new System.Windows.Forms.Label();
			this.tb_main = new System.Windows.Forms.ToolBar();
			this.sb_main = new System.Windows.Forms.StatusBar();
			this.lb_border = new System.Windows.Forms.Label();
			this.lb_margin = new System.Windows.Forms.Label();
			this.irc = new CALVOLIO.IrcControl();
			this.SuspendLayout();
			// 
			// lb_border2
			// 
			this.lb_border2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lb_border2.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_border2.Location = new System.Drawing.Point(0, 44);
			this.lb_border2.Name = "lb_border2";
			this.lb_border2.Size = new System.Drawing.Size(792, 2);
			this.lb_border2.TabIndex = 1;
			// 
			// lb_margin2
			// 
			this.lb_margin2.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_margin2.Location = new System.Drawing.Point(0, 46);
			this.lb_margin2.Name = "lb_margin2";
			this.lb_margin2.Size = new System.Drawing.Size(792, 4);
			this.lb_margin2.TabIndex = 2;
			// 
			// tb_main
			// 
			this.tb_main.AutoSize = false;
			this.tb_main.Divider = false;
			this.tb_main.DropDownArrows = true;
			this.tb_main.Location = new System.Drawing.Point(0, 4);
			this.tb_main.Name = "tb_main";
			this.tb_main.ShowToolTips = true;
			this.tb_main.Size = new System.Drawing.Size(792, 40);
			this.tb_main.TabIndex = 3;
			this.tb_main.Visible = false;
			this.tb_main.VisibleChanged += new System.EventHandler(this.tb_main_VisibleChanged);
			// 
			// sb_main
			// 
			this.sb_main.Location = new System.Drawing.Point(0, 521);
			this.sb_main.Name = "sb_main";
			this.sb_main.Size = new System.Drawing.Size(792, 22);
			this.sb_main.TabIndex = 4;
			this.sb_main.Visible = false;
			// 
			// lb_border
			// 
			this.lb_border.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lb_border.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_border.Location = new System.Drawing.Point(0, 0);
			this.lb_border.Name = "lb_border";
			this.lb_border.Size = new System.Drawing.Size(792, 2);
			this.lb_border.TabIndex = 5;
			this.lb_border.Visible = false;
			// 
			// lb_margin
			// 
			this.lb_margin.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_margin.Location = new System.Drawing.Point(0, 2);
			this.lb_margin.Name = "lb_margin";
			this.lb_margin.Size = new System.Drawing.Size(792, 2);
			this.lb_margin.TabIndex = 6;
			this.lb_margin.Visible = false;
			// 
			// irc
			// 
			this.irc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.irc.Location = new System.Drawing.Point(0, 50);
			this.irc.Name = "irc";
			this.irc.Size = new System.Drawing.Size(792, 471);
			this.irc.TabIndex = 7;
			// 
			// FBase
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 543);
			this.Controls.Add(this.irc);
			this.Controls.Add(this.lb_margin2);
			this.Controls.Add(this.lb_border2);
			this.Controls.Add(this.tb_main);
			this.Controls.Add(this.sb_main);
			this.Controls.Add(this.lb_margin);
			this.Controls.Add(this.lb_border);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mm_main;
			this.Name = "FBase";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = ".IRC";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Per-user data folder; if it can't be created, dataFolder becomes null and no Logs, In or
			// Out folders are made.
			string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "CalvoLio" + Path.DirectorySeparatorChar + "dotIRC";
			if(!Directory.Exists(dataFolder))
			{
				try {Directory.CreateDirectory(dataFolder);}
				catch{dataFolder = null;}
			}
			if(dataFolder != null)
			{
				string folder = dataFolder + Path.DirectorySeparatorChar + "Logs";
				if(!Directory.Exists(folder))
				{
					// Each subfolder failure is ignored on its own, so one folder that can't be
					// created does not stop the others.
					try {Directory.CreateDirectory(folder);}catch{}
				}
				folder = dataFolder + Path.DirectorySeparatorChar + "In";
				if(!Directory.Exists(folder))
				{
					try {Directory.CreateDirectory(folder);}catch{}
				}
				folder = dataFolder + Path.DirectorySeparatorChar + "Out";
				if(!Directory.Exists(folder))
				{
					try {Directory.CreateDirectory(folder);}catch{}
				}
			}
			
			MainForm form = new MainForm();
			// LoadConf runs before the window is shown; on false the form is disposed and the
			// message loop never starts. dataFolder may be null here.
			if(!form.irc.LoadConf(form.mm_main, form.tb_main, form.sb_main, dataFolder))
			{
				form.Dispose();
			}
			else Application.Run(form);
		}
		
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Only Alt with a top-row digit from 0 to 9 goes to the control; if ProcessKey returns
			// false, the key falls through to normal dialog handling like every other key.
			if(keyData == (Keys.Alt|Keys.D0)||keyData == (Keys.Alt|Keys.D1)||keyData == (Keys.Alt|Keys.D2)||keyData == (Keys.Alt|Keys.D3)||keyData == (Keys.Alt|Keys.D4)||keyData == (Keys.Alt|Keys.D5)||keyData == (Keys.Alt|Keys.D6)||keyData == (Keys.Alt|Keys.D7)||keyData == (Keys.Alt|Keys.D8)||keyData == (Keys.Alt|Keys.D9))
				if(irc.ProcessKey(keyData))
					return true;
			return base.ProcessDialogKey (keyData);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}
