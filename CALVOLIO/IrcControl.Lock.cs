using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		/// <summary>
		/// Locks the program at once (the Lock button, the Options Restrict page, /lock): the window
		/// is hidden, menus and queued dialogs are blocked, and the lock password is asked until
		/// it is given. Then the window comes back. With no password set it opens the Restrict
		/// page instead, as the toolbar's Lock button does.
		/// </summary>
		public void Lock()
		{
			if (Config.LockCode == 0)
			{
				SendCommand("/config Restrict");
				return;
			}
			Form form = this.FindForm();
			trayMenuState = this;
			if (form != null)
				form.Hide();
			DialogResult result;
			do
			{
				ConnectDialog dialog = new ConnectDialog(this);
				if (form != null)
				{
					dialog.Text = form.Text;
					dialog.Icon = form.Icon;
				}
				result = dialog.ShowDialog();
				dialog.Dispose();
			} while (result != DialogResult.OK);
			trayMenuState = null;
			if (form != null)
				form.Show();
		}

		/// <summary>
		/// The lock code kept in Config.LockCode for a lock password: the first four bytes of its
		/// SHA-256, the same on every run and runtime.
		/// </summary>
		internal static int LockCode(string password)
		{
			using (SHA256 sha = SHA256.Create())
				return BitConverter.ToInt32(sha.ComputeHash(Encoding.UTF8.GetBytes(password)), 0);
		}

		/// <summary>
		/// True for a nickname as RFC 2812 defines it: a letter or one of []\`_^{|} first, then
		/// letters, digits, those and '-'. With first false the first character may also be a
		/// digit or '-'.
		/// </summary>
		internal static bool IsValidNick(string nick, bool first)
		{
			if (nick == null || nick == "")
				return false;
			for (int i = 0; i < nick.Length; i++)
			{
				char c = nick[i];
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || "[]\\`_^{|}".IndexOf(c) != -1)
					continue;
				if ((c >= '0' && c <= '9') || c == '-')
				{
					if (i > 0 || !first)
						continue;
				}
				return false;
			}
			return true;
		}

		/// <summary>True for a user name (ident) as RFC 2812 defines it: no NUL, CR, LF, space or '@'.</summary>
		internal static bool IsValidUserName(string user)
		{
			return user != null && user != "" && user.IndexOfAny(new char[] { '\0', '\r', '\n', ' ', '@' }) == -1;
		}
	}
}
