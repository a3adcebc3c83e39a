using System;
using System.Net.Sockets;

namespace CALVOLIO
{
	public class SecureSocket
	{
	}
}
