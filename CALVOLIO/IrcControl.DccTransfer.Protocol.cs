/*
 * Drives one DCC file transfer through its socket states. ProcessState reads the connection's
 * StatusCode and acts on it. Failures end the transfer with an ErrorCode, and Negotiating sends
 * the DCC SEND offer over IRC. Established starts sending or asks the peer to resume, DataReceived
 * either writes and acknowledges incoming data or reads acknowledgements and sends more, and
 * Closed judges success by the byte count. Every path that drops the connection then calls Finish.
 * OnHostResolved and OnAddressResolved form an asynchronous lookup path: the DNS callback marshals
 * the address to the UI thread, which sends the offer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace CALVOLIO {
	public partial class IrcControl: UserControl {

/// <summary>
/// A class that handles all information about a DCC file transfer (file sending or file receiving).
/// </summary>
public partial class DccTransfer {

public static int NextId = 1;
/// <summary>
/// UpdateSummary counts only transfers in the Transferring phase.
/// </summary>
public class TransferPhase {
	public const int Idle=0;                  // Not started yet.
	public const int Connecting=1;            // Waiting for the connection.
	public const int Transferring=2;          // Transfer in progress.
	public const int Completed=3;             // Finished, cancelled or failed.
}
/// <summary>
/// Used internally.
/// </summary>
void ProcessState() {
	// Once the connection has been dropped there is nothing to do, and Finish is not repeated.
	if(this.Connection==null) {
		return;
	}
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.ResolveFailed) {
		// Each failure status maps to one ErrorCode: resolve 4, bind 6, listen 7, accept 8,
		// connect 9 and general error 10.
		this.Connection.Disconnect();
		this.Connection=null;
		this.ErrorCode=4;
		this.Phase=TransferPhase.Completed;
		this.NeedsRefresh=true;
	} 
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.BindFailed) {
		this.Connection.Disconnect();
		this.Connection=null;
		this.ErrorCode=6;
		this.Phase=TransferPhase.Completed;
		this.NeedsRefresh=true;
	} 
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.ListenFailed) {
		this.Connection.Disconnect();
		this.Connection=null;
		this.ErrorCode=7;
		this.Phase=TransferPhase.Completed;
		this.NeedsRefresh=true;
	} 
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.AcceptFailed) {
		this.Connection.Disconnect();
		this.Connection=null;
		this.ErrorCode=8;
		this.Phase=TransferPhase.Completed;
		this.NeedsRefresh=true;
	} 
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.ConnectFailed) {
		this.Connection.Disconnect();
		this.Connection=null;
		this.ErrorCode=9;
		this.Phase=TransferPhase.Completed;
		this.NeedsRefresh=true;
	}  
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.Error) {
		this.Connection.Disconnect();
		this.Connection=null;
		this.ErrorCode=10;
		this.Phase=TransferPhase.Completed;
		this.NeedsRefresh=true;
	}  
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.Negotiating) { // Preparing to accept.
		this.Phase=TransferPhase.Connecting;
		// A passive transfer sends nothing at this point; an active one announces its listening
		// port.
		if(this.IsPassive==false) {
			if(this.Session!=null) {                                           // Do send the DCC.
				System.Net.IPAddress address=null;
				bool useBoundAddress=false;
				// With SOCKS4 or SOCKS5 transfers going through the proxy, the connection's bound
				// local address is used unless it is the wildcard address. Otherwise a configured
				// host address is parsed, and a parse failure leaves address null. A remaining
				// null falls back to the session's resolved address, then to the IRC socket's
				// local address.
				if(this.Owner.Config.GetUseProxy()==true && this.Owner.Config.TransfersThroughProxy==true) {
					if(this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks4 || this.Owner.Config.ProxyType==SocketConnection.ProxyType.Socks5) {
						useBoundAddress=true;
						if(!this.Connection.LocalEndPoint.Address.Equals(System.Net.IPAddress.Any)) {
							address=this.Connection.LocalEndPoint.Address; 
						}
					}
				}
				if(useBoundAddress==false) {
					if(this.Owner.Config.GetHostAddress()!=null) {             // If explicitly set an alternative local IP.
						try {
							address=System.Net.IPAddress.Parse(this.Owner.Config.GetHostAddress());
						}
						catch {;}
					}
				}
				if(address==null) {
					if(this.Session.ResolvedAddress!=null) {
						address=this.Session.ResolvedAddress;
					}
					else {
						address=((IPEndPoint) this.Session.Session.DataSocket.LocalEndPoint).Address;
					}
				}
				// BytesDone holds the local listening port here, and it becomes the port field of
				// the offer.
				this.BytesDone=this.Connection.LocalEndPoint.Port; 
				// Spaces in the file name become underscores so the name stays one word. The total
				// is appended with a leading space only when BytesTotal is positive, since a null
				// argument formats as empty.
				this.Session.SendMessage("PRIVMSG {0} :\x0001DCC SEND {1} {2} {3} {4}{5}\x0001", this.Nick, this.FileName.Replace(' ', '_'), IrcControl.ToDccAddress(address), this.BytesDone, this.FileSize, this.BytesTotal>0 ? ' '+this.BytesTotal.ToString() : null);
				this.Session.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC SEND {1} {2} {3} {4}{5}", this.Nick, this.FileName.Replace(' ', '_'), IrcControl.ToDccAddress(address), this.BytesDone, this.FileSize, this.BytesTotal>0 ? ' '+this.BytesTotal.ToString() : null);
			}
			else {                                                                 // Must be aborted, the requester is gone.
				this.Connection.Disconnect();
				this.Connection=null;
				this.ErrorCode=11;
				this.Phase=TransferPhase.Completed;
			}
		} 
		this.NeedsRefresh=true;
	}  
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.Established) { // Accepted connection.
		this.Phase=TransferPhase.Transferring;
		this.LastTick=System.DateTime.Now;
		if(this.IsCompleted==false && this.IsDownload==false) {
			this.LastActivity=System.DateTime.Now;
			
			// Enqueue maximum 7 KB if possible.
			if(this.AckedBytes<=this.BytesTransferred && (this.BytesTransferred-this.AckedBytes<7*1024) && this.BytesTransferred<this.FileSize) {
				int n1=(int) ((7*1024)-(this.BytesTransferred-this.AckedBytes));
				n1=this.File.Read(this.Buffer,0,n1);       // Read data from the open file.
				if(n1>0) {
					this.Connection.SendBytes(this.Buffer,n1);      // Send.  
					this.BytesTransferred+=n1;              // Increase output position in file.
				}
			}
		}
		else if(this.IsCompleted==true && this.IsDownload==false) {            // Ask the foreign client to resume.
			// For a completed send, a "120 nick size name" line asks the peer where to resume.
			// AwaitingReply routes its answer into the DataReceived branch.
			this.Connection.SendFormatted("120 "+this.Owner.Config.GetNickname()+' '+this.FileSize.ToString()+' '+this.FileName, new object[0]);
			this.AwaitingReply=true;
		}
		this.NeedsRefresh=true;
		if(this.Owner.transferWindow!=null) {
			this.Owner.transferWindow.UpdateSummary();
			this.Owner.transferWindow.UpdateState();
		}
	}  
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.DataReceived)  // Data is available.
	{                                                                                  
		this.LastTick=System.DateTime.Now;
		if(this.IsCompleted==true && this.IsDownload==false && this.AwaitingReply==true) {
			// The reply is parsed as words "121 nick position". Line mode is then switched off,
			// since only raw file data and acknowledgements follow.
			IrcControl.CommandLine reply = new IrcControl.CommandLine(this.Connection.StatusText, false, 0);
			if(reply.Words[0]=="121") {
				this.Nick=reply.Words[1]; // updated nick
				this.Host=this.Alias;
				this.Connection.SetLineMode(false);
				
				long position;
				try {
					// An unreadable position counts as 0, which skips the seek.
					position=long.Parse(reply.Words[2]);
				}
				catch {
					position=0L;
				} 
				if(position!=0L) {
					this.SeekTo(position);  // Resume.
				}
				
				this.LastActivity=System.DateTime.Now;
				
				// Enqueue maximum 7 KB if possible.
				if(this.AckedBytes<=this.BytesTransferred && (this.BytesTransferred-this.AckedBytes<7*1024) && this.BytesTransferred<this.FileSize) {
					int n1=(int) ((7*1024)-(this.BytesTransferred-this.AckedBytes));
					n1=this.File.Read(this.Buffer,0,n1);       // Read data from the open file.
					if(n1>0) {
						this.Connection.SendBytes(this.Buffer,n1);      // Send.
						this.BytesTransferred+=n1;              // Increase output position in file.
					}
				}

				reply.Clear();
			}
			else {
				// Any reply other than 121 goes to TryFinish, and the return skips both the
				// refresh and the Finish check at the end.
				this.TryFinish();
				reply.Clear();
				return;
			}
			this.AwaitingReply=false;
		}  
		else if(this.File!=null) {
			if(this.IsDownload==true) {                                        // Receiving.
				try {
					// A write failure ends the transfer with code 2 and nulls Connection, which
					// the next check uses to skip the acknowledgement.
					this.File.Write(this.Connection.buffer,0,this.Connection.BufferedCount);               // Write data to the open file.
				}
				catch {
					this.Connection.Disconnect();
					this.Connection=null;
					this.ErrorCode=2;
					this.Phase=TransferPhase.Completed;
					if(this.Owner.transferWindow!=null) {
						this.Owner.transferWindow.UpdateSummary();
					}
				} 
	
				if(this.Connection!=null) {
					// LastActivity is refreshed only while the count still equals
					// BytesAtLastCheck.
					if(this.BytesTransferred==this.BytesAtLastCheck) {
						this.LastActivity=System.DateTime.Now;
					}
					this.BytesTransferred+=this.Connection.BufferedCount;

					// The acknowledgement is the low 32 bits of the total received, big-endian.
					// For 70000 (0x11170) the bytes are 00 01 11 70.
					this.Buffer[0]=(byte) ((this.BytesTransferred>>24)&0xFF);                 // Acknowledge the received byte count in network order.
					this.Buffer[1]=(byte) ((this.BytesTransferred>>16)&0xFF); 
					this.Buffer[2]=(byte) ((this.BytesTransferred>>8)&0xFF); 
					this.Buffer[3]=(byte) (this.BytesTransferred&0xFF); 

					this.Connection.SendBytes(this.Buffer,4);                                  // Send confirmation.
					
					this.AckedBytes=this.BytesTransferred;                                         // Confirm.
				}
			}  
			else {                                                             // Sending.
				// Each complete 4-byte group is one acknowledgement, and later ones overwrite
				// earlier ones. A trailing group shorter than 4 bytes is not read in this pass.
				for(int n1=0;n1+4<=this.Connection.BufferedCount;n1+=4) {                       // Foreign client sent confirmations.

					this.AckedBytes=(uint) ((this.Connection.buffer[n1] << 24) | (this.Connection.buffer[n1+1]<<16) | (this.Connection.buffer[n1+2]<<8) | (this.Connection.buffer[n1+3]<<0));
					// An acknowledgement covering the whole file completes the transfer with code
					// 0 and stops reading further groups.
					if(this.AckedBytes>=this.FileSize) {               // Transfer is complete.    
						this.Connection.Disconnect();                    // Close connection.
						this.Connection=null;
						this.ErrorCode=0;
						this.Phase=TransferPhase.Completed;
						if(this.Owner.transferWindow!=null) {
							this.Owner.transferWindow.UpdateSummary();
						}
						break;
					}
				} 
				
				// Enqueue more, maximum 7 KB if possible.
				if(this.Connection!=null) {
					if(this.AckedBytes<=this.BytesTransferred && (this.BytesTransferred-this.AckedBytes<7*1024) && this.BytesTransferred<this.FileSize) {
						int n1=(int) ((7*1024)-(this.BytesTransferred-this.AckedBytes));
						n1=this.File.Read(this.Buffer,0,n1);      // Read data from the open file.  
						if(n1>0) {
							this.Connection.SendBytes(this.Buffer,n1);      // Send.
							this.BytesTransferred+=n1;              // Increase output position in file.
						}
					}
				}
			}
		}
		this.NeedsRefresh=true;
	}  
	else if(this.Connection.StatusCode==SocketConnection.ConnectionStatus.Closed) {      // Closed normally.
		this.Connection.Disconnect();
		this.Connection=null;
		// A close before FileSize bytes were moved is reported as code 12; a full count is
		// success.
		if(this.BytesTransferred<this.FileSize) {
			this.ErrorCode=12;
		} 
		else {
			this.ErrorCode=0;
		}
		this.Phase=TransferPhase.Completed;
		this.NeedsRefresh=true;
		if(this.Owner.transferWindow!=null) {
			this.Owner.transferWindow.UpdateSummary();
		}	
	}      
	// Every branch that nulled Connection during this call reaches Finish here.
	if(this.Connection==null) {
		this.Finish();
	}
}
/// <summary>
/// Used internally.
/// </summary>
internal void OnHostResolved(IAsyncResult result) {
	IPHostEntry entry=null;
	try {
		// EndResolve throws on a failed lookup, and that case is passed on as a null address.
		entry=Dns.EndResolve(result);
	}
	catch {
		entry=null;
	}
	// Close may have cleared Owner while the lookup ran; the result is then dropped.
	IrcControl owner=this.Owner;
	if(owner!=null) {
		// The resolve callback runs off the UI thread, so Invoke runs OnAddressResolved on the
		// control's thread. Only the first address of the entry is used.
		owner.Invoke(new ResolveCallback(this.OnAddressResolved), new object[] {entry==null ? null : entry.AddressList[0]});
	}
}
internal delegate void ResolveCallback(IPAddress address);
/// <summary>
/// Used internally.
/// </summary>
internal void OnAddressResolved(IPAddress address) {
	// The result is ignored if the transfer has been removed or the session has disconnected
	// meanwhile.
	if(this.Owner!=null && this.Owner.DccTransfers.Contains(this)==true && this.Session!=null && this.Session.IsConnected()==true) {
		if(address==null) {
			// A missing address ends the transfer with code 4, the same code as a failed socket
			// resolve.
			this.ErrorCode=4;
			this.Phase=TransferPhase.Completed;
			this.NeedsRefresh=true;
			if(this.Owner.transferWindow!=null) {
				this.Owner.transferWindow.UpdateState();
			}
		}
		else {
			// The port is always 0 here and BytesTotal is always appended, unlike the offer sent
			// from the Negotiating branch.
			this.Session.SendMessage("PRIVMSG {0} :\x0001DCC SEND {1} {2} 0 {3} {4}\x0001", this.Nick, this.FileName.Replace(' ', '_'), IrcControl.ToDccAddress(address), this.FileSize, this.BytesTotal.ToString());
			this.Session.PrintLine(this.Owner.Config.RedirectToActiveCtcp, 13, "-> [{0}] DCC SEND {1} {2} 0 {3} {4}", this.Nick, this.FileName.Replace(' ', '_'), IrcControl.ToDccAddress(address), this.FileSize, this.BytesTotal.ToString());
		}
	}
}
public class TransferState {
	public const int Offered=0;
	public const int Accepted=1;
	public const int Connected=2;
	public const int Negotiating=3;
	public const int Listening=4;
	public const int Sending=5;
	public const int Receiving=6;
	public const int Pausing=7;
	public const int Resuming=8;
	public const int Verifying=9;
	public const int Connecting=10;
	public const int Waiting=11;
	public const int Acknowledging=12;
	public const int Completing=13;
	public const int Failed=14;
}

}    // End of class.





}   // End of partial class: IrcControl
}   // End of namespace: CALVOLIO
