using System;
using System.Windows.Forms;

namespace CALVOLIO
{
	public partial class IrcControl : UserControl
	{
		internal partial class ClientContext
		{
			// The other fields keep their initial null and false.
			public ClientContext(IrcControl.ChannelWindow channel)
			{
				Irc = channel.Connection.Owner;
				SetSession(channel.Connection);
				Channel = channel;
				IsChannel = true;
			}

			public ClientContext(IrcControl.QueryWindow query)
			{
				Irc = query.connection.Owner;
				SetSession(query.connection);
				User = query;
				IsUser = true;
			}

			public ClientContext(IrcControl.ChannelListWindow listWindow)
			{
				Irc = listWindow.connection.Owner;
				SetSession(listWindow.connection);
				Query = listWindow;
				IsQuery = true;
			}

			public ClientContext(IrcControl.ChannelItem linksWindow)
			{
				Irc = linksWindow.connection.Owner;
				SetSession(linksWindow.connection);
				Item = linksWindow;
				IsItem = true;
			}

			/// <summary>
			/// Contexts without a session of their own (DCC chats, panels, the owner) fall back to
			/// the chat's server session, then to the status session.
			/// </summary>
			public IrcControl.IrcConnection GetSession() {
				if( session != null) {
					return session;
				}
				if( Group != null && Group.Request != null) {
					return Group.Request;
				}
				return (Irc != null && Irc.Sessions.Count > 0) ? (IrcControl.IrcConnection)Irc.Sessions[0] : null;
			}
		}
	}
}
