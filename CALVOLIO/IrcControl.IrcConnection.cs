using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
	  /// <summary>
    /// IRC Server
    /// </summary>
    public partial class IrcConnection
    {
			internal IrcControl Owner;
			internal SocketConnection Session;

			// The status window; its tab host, output and input are reached through it.
			internal ChatControl View;
			internal TreeNode TreeNode;
			internal IrcControl.InputHistory Transcript;
			internal System.IO.StreamWriter LogWriter;

			// Command-name completion state of the status input.
			internal string PendingSource;
			internal string PendingTarget;

			public ArrayList Users;
			public ArrayList Queries;
			public ArrayList TimedCommands;
			internal IrcControl.ChannelListWindow ListWindow;
			internal IrcControl.ChannelItem LinksWindow;

			// Server parameters, kept for reconnect and retry. ServerOption is the SSL flag.
			public string DisplayName;
			public int ServerPort;
			public string ServerPassword;
			public bool ServerOption;

			// Own current nick, and the network name (005 NETWORK=), null until known.
			public string MyNick;
			public string Nick;
			public IPAddress ResolvedAddress;
			public string NameList;

			// UseColors is the timestamp flag; WindowId the alarm flags.
			public bool UseColors;
			public int WindowId;

			public bool IsAway;
			public bool NickRetryPending;
			public DateTime LastActivity;
			public DateTime LastNickAttempt;
			public DateTime LastResend;
			public int ResendCount;

			// Channel-type chars and nick-prefix chars (005 CHANTYPES, PREFIX); server and own
			// nick for the "Status" double-click action.
			public string qg = "#&";
			public string x97 = "@+";
			public string qd;
			public string pz;

			private bool registered;
			private bool retrying;

			// ------------------------------------------------------------- //
			// Constructor

			public IrcConnection(IrcControl A_0)
			{
				this.Owner = A_0;
				this.Session = null;
				this.Users = new ArrayList();
				this.Queries = new ArrayList();
				this.TimedCommands = new ArrayList();
				this.UseColors = A_0.Config.GetUseColors();
				this.WindowId = A_0.Config.GetPageCount();
				this.Transcript = new IrcControl.InputHistory(A_0.Config.GetMaxItems());
				this.LastActivity = DateTime.Now;

				this.View = new ChatControl(new IrcControl.ClientContext(this));

				// 0 = left, 1 = bottom, 2 = right, 3 = left then floated.
				if (A_0.Config.DefaultPanelStatus == 1)
				{
					A_0.BottomDock.AddPage(this.View.tree);
				}
				else if (A_0.Config.DefaultPanelStatus == 2)
				{
					A_0.RightDock.AddPage(this.View.tree);
				}
				else if (A_0.Config.DefaultPanelStatus == 0)
				{
					A_0.LeftDock.AddPage(this.View.tree);
				}
				else if (A_0.Config.DefaultPanelStatus == 3)
				{
					A_0.LeftDock.AddPage(this.View.tree);
					this.View.tree.PopOutAtHost();
				}

				if (A_0.treeWindow != null)
				{
					this.TreeNode = A_0.treeWindow.AddNode(this);
				}
				else
				{
					this.TreeNode = null;
				}

				if (A_0.Config.GetRecursive())
				{
					this.LogWriter = IrcControl.OpenLogFile(new IrcControl.ClientContext(this));
				}

				this.UpdateTitle();
			}

			// Tree node under its other name.
			internal TreeNode x61
			{
				get { return this.TreeNode; }
				set { this.TreeNode = value; }
			}

			// The status view under its other name.
			internal ChatControl TitleBar
			{
				get { return this.View; }
			}

			// ------------------------------------------------------------- //
			// State

			public bool IsConnected()
			{
				return this.Session != null && this.Session.State == 2;
			}

			public bool IsRegistered()
			{
				return this.registered && this.IsConnected();
			}

			public IrcControl.ChannelWindow x8(string A_0)
			{
				foreach (IrcControl.ChannelWindow A_1 in this.Users)
				{
					if (String.Compare(A_1.Name, A_0, true) == 0)
					{
						return A_1;
					}
				}
				return null;
			}

			// ------------------------------------------------------------- //
			// Title

			public void InitializeTitleBar()
			{
				this.View.inputBox.Height = (this.View.inputBox.Font.Height + 1) * this.Owner.Config.GetItemHeightFactor() + 6;
				this.UpdateTitle();
			}

			public void UpdateTitle()
			{
				StringBuilder A_0 = new StringBuilder("Status");

				if (this.DisplayName != null)
				{
					A_0.Append(": ");
					A_0.Append(this.DisplayName);
					if (this.IsConnected() && this.MyNick != null)
					{
						A_0.Append(" (");
						A_0.Append(this.MyNick);
						A_0.Append(')');
					}
				}

				string A_1 = this.DisplayName != null ? this.DisplayName : "Status";
				this.View.tree.Text = A_0.ToString();
				this.View.tree.SetTitle(A_1);
				if (this.TreeNode != null)
				{
					this.TreeNode.Text = A_1;
				}
			}

			// ------------------------------------------------------------- //
			// Print to the status window

			public void WriteLine(object A_0, string A_1, params object[] o)
			{
				if (A_1 == null)
				{
					return;
				}

				if (o == null)
				{
					o = A_1.IndexOf('{') != -1 ? new object[] { "" } : new object[0];
				}

				string A_2 = o.Length == 0 ? A_1 : String.Format(A_1, o);
				string[] A_3 = A_2.Split('\n');
				Color A_4 = A_0 is Color ? (Color)A_0 : IrcControl.ColorPalette.GetColor((int)A_0);

				// A final empty piece (text ending in '\n') is dropped.
				for (int tmp0 = 0; tmp0 < A_3.Length; tmp0++)
				{
					if (tmp0 == A_3.Length - 1 && tmp0 > 0 && A_3[tmp0] == "")
					{
						break;
					}

					string A_5 = IrcControl.FilterText(A_3[tmp0]);
					if (this.UseColors)
					{
						A_5 = String.Format("[{0:00}:{1:00}] {2}", DateTime.Now.Hour, DateTime.Now.Minute, A_5);
					}

					this.View.output.AppendColoredText(A_4, this.View.output.GetTextEnd() == 0 ? A_5 : '\n' + A_5);

					if (this.LogWriter != null)
					{
						IrcControl.WriteLog(this.LogWriter, A_5);
					}
				}

				if (!this.View.tree.IsFocusedInGroup())
				{
					if (IrcControl.ConfigStore.AlarmKind.HasSideFlag(this.WindowId))
					{
						this.View.tree.SetIsPinned(true);
					}
					else
					{
						this.View.tree.SetIsActive(true);
					}

					if (IrcControl.ConfigStore.AlarmKind.HasStyle(this.WindowId))
					{
						this.Owner.PlaySoundForEvent(IrcControl.ConfigStore.AlarmKind.GetStyle(this.WindowId));
					}
				}
			}

			// ------------------------------------------------------------- //
			// Connect

			public void Connect(bool A_0, string A_1, int A_2, string A_3)
			{
				if (A_1 == null)
				{
					return;
				}

				this.ResendCount = 0;
				this.retrying = false;
				this.Start(A_0, A_1, A_2, A_3);
			}

			// Retry from the idle timer: the retry count is left to the caller.
			public void Requeue(bool A_0, string A_1, int A_2, string A_3)
			{
				this.retrying = true;
				this.Start(A_0, A_1, A_2, A_3);
			}

			private void Start(bool A_0, string A_1, int A_2, string A_3)
			{
				if (this.Session != null)
				{
					if (this.IsConnected())
					{
						this.Session.Disconnect("QUIT :{0}", this.Owner.Config.GetQuitMessage());
					}
					else
					{
						this.Session.Disconnect();
					}
					this.Session = null;
					this.Closed();
				}

				this.ServerOption = A_0;
				this.DisplayName = A_1;
				this.ServerPort = A_2 != 0 ? A_2 : 6667;
				this.ServerPassword = A_3;
				this.registered = false;
				this.Nick = null;

				// Ident mode 2 (OnConnect) runs the ident server while connecting.
				if (this.Owner.Config.GetMinimumWidth() == 2 && this.Owner.IdentServer == null)
				{
					this.Owner.IdentServer = new IdentServer2(this.Owner, new MethodInvoker(this.Owner.HandleIdentEvent), this.Owner.Config.GetUserName());
				}

				bool A_4 = this.Owner.Config.GetAnimated() && this.Owner.Config.ServerThroughProxy;
				if (A_4)
				{
					this.WriteLine(12, "*** Connecting to {0} {1} ({2})", this.Owner.Config.FontSize==1 ? "Socks4 proxy" : this.Owner.Config.FontSize==2 ? "Socks5 proxy" : this.Owner.Config.FontSize==3 ? "HTTP proxy" : "proxy", this.Owner.Config.FontName, this.Owner.Config.ProxyPort);
				}
				else
				{
					this.WriteLine(12, "*** Connecting to {0} ({1})", this.DisplayName, this.ServerPort);
				}

				this.Session = new SocketConnection(this.Owner, new MethodInvoker(this.OnSocketEvent), 8192, 8192, this.Owner.Config.Bold, true, A_4 ? this.Owner.Config.FontSize : 0, this.Owner.Config.FontName, this.Owner.Config.ProxyPort, this.Owner.Config.BackgroundImage, this.Owner.Config.ProxyPassword, false, this.ServerOption, this.DisplayName, this.ServerPort, 0);
				this.LastActivity = DateTime.Now;
				this.UpdateTitle();
			}

			// ------------------------------------------------------------- //
			// Quit

			public void Quit(string A_0)
			{
				this.ResendCount = 0;

				if (this.Session == null)
				{
					return;
				}

				// Disconnect sends the QUIT before closing and raises no Closed event.
				this.Session.Disconnect("QUIT :{0}", A_0 != null ? A_0 : this.Owner.Config.GetQuitMessage());
				this.Session = null;
				this.WriteLine(12, "*** Disconnected");
				this.Closed();
			}

			public void CheckNotifyList()
			{
				StringBuilder A_0 = new StringBuilder("ISON");

				foreach (IrcControl.ChannelInfo A_1 in this.Owner.nickLists)
				{
					A_0.Append(' ');
					A_0.Append(A_1.Name);
				}

				this.SendMessage(A_0.ToString());
			}

			// ------------------------------------------------------------- //
			// Close (/close)

			public void Close()
			{
				this.Quit(null);

				foreach (IrcControl.ChannelWindow A_0 in this.Users)
				{
					A_0.Close();
				}
				this.Users.Clear();

				foreach (IrcControl.QueryWindow A_1 in this.Queries)
				{
					A_1.Close14();
				}
				this.Queries.Clear();

				if (this.ListWindow != null)
				{
					this.ListWindow.Close4();
					this.ListWindow = null;
				}

				if (this.LinksWindow != null)
				{
					this.LinksWindow.Close9();
					this.LinksWindow = null;
				}

				if (this.Owner.treeWindow != null)
				{
					this.Owner.treeWindow.RemoveNode(this);
				}

				if (this.LogWriter != null)
				{
					IrcControl.CloseLogFile(this.LogWriter);
					this.LogWriter = null;
				}

				this.View.Dispose();
				this.Owner.Sessions.Remove(this);
			}
    }
	}
}
