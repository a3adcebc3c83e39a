using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		internal partial class ClientContext
		{
			// The other fields keep their initial null and false.
			public ClientContext(IrcControl.ChannelWindow A_0)
			{
				Irc = A_0.Connection.Owner;
				SetSession(A_0.Connection);
				Channel = A_0;
				IsChannel = true;
			}

			public ClientContext(IrcControl.QueryWindow A_0)
			{
				Irc = A_0.connection.Owner;
				SetSession(A_0.connection);
				User = A_0;
				IsUser = true;
			}

			public ClientContext(IrcControl.ChannelListWindow A_0)
			{
				Irc = A_0.connection.Owner;
				SetSession(A_0.connection);
				Query = A_0;
				IsQuery = true;
			}

			public ClientContext(IrcControl.ChannelItem A_0)
			{
				Irc = A_0.connection.Owner;
				SetSession(A_0.connection);
				Item = A_0;
				IsItem = true;
			}

			/// <summary>
			/// Contexts without a session of their own (DCC chats, panels, the owner) fall back to
			/// the chat's server session, then to the status session.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
			public IrcControl.IrcConnection GetSession() {
				if( session != null) {
					return session;
				}
				if( Group != null && Group.Request != null) {
					return Group.Request;
				}
				return (Irc != null && Irc.Sessions.Count > 0) ? (IrcControl.IrcConnection)Irc.Sessions[0] : null;
			}

			public IrcControl.IrcConnection x6() {
				return this.GetSession();
			}
		}
	}
}
