// Stand-in for the mail library's IMAP client: hands every call on to MailKit's ImapClient,
// connecting and logging in on first use, and words failures the way the callers look for them.
using System;
using System.IO;
using System.Net.Sockets;
using MailKit;
using MailKit.Security;

namespace Aspose.Email.Clients.Imap
{
	public class ImapClient : IDisposable
	{
		readonly MailKit.Net.Imap.ImapClient mk = new MailKit.Net.Imap.ImapClient();
		readonly string host, user, password;
		readonly int port;

		public ImapClient(string host, int port, string username, string password)
		{
			this.host = host;
			this.port = port;
			user = username;
			this.password = password;
		}

		public SecurityOptions SecurityOptions { get; set; }

		// Milliseconds, for connecting and for every command.
		public int Timeout
		{
			get { return mk.Timeout; }
			set { mk.Timeout = value; }
		}

		// Only OAuth logins carry a token; this client logs in with a password.
		public string AccessToken { get; }

		// The connected, logged-in session (connects and logs in when there is none).
		public object CurrentConnection
		{
			get { return Session(); }
		}

		public string Delimiter
		{
			get
			{
				var c = Session();
				return (c.PersonalNamespaces.Count > 0 ? c.PersonalNamespaces[0].DirectorySeparator : c.Inbox.DirectorySeparator).ToString();
			}
		}

		public bool ExistFolder(string path)
		{
			try
			{
				Session().GetFolder(path);
				return true;
			}
			catch (FolderNotFoundException)
			{
				return false;
			}
		}

		// Creates the folder path (levels split by the server's delimiter), making missing parents.
		public void CreateFolder(string path)
		{
			var c = Session();
			IMailFolder folder = c.GetFolder(c.PersonalNamespaces[0]);
			foreach (string name in path.Split(Delimiter[0], StringSplitOptions.RemoveEmptyEntries))
			{
				try
				{
					folder = folder.GetSubfolder(name);
				}
				catch (FolderNotFoundException)
				{
					folder = folder.Create(name, true);
				}
			}
		}

		// Appends one message to the folder.
		public void AppendMessages(string folder, MailMessage message)
		{
			Session().GetFolder(folder).Append(new AppendRequest(message.Mime));
		}

		public void Dispose()
		{
			try
			{
				if (mk.IsConnected)
					mk.Disconnect(true);
			}
			catch (Exception)
			{
			}
			mk.Dispose();
		}

		MailKit.Net.Imap.ImapClient Session()
		{
			try
			{
				if (!mk.IsConnected)
				{
					// Port 993 speaks TLS from the start, so SSLExplicit there connects as SSLImplicit does.
					mk.Connect(host, port, SecurityOptions == SecurityOptions.SSLImplicit || port == 993 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls);
				}
				if (!mk.IsAuthenticated)
					mk.Authenticate(user, password);
				return mk;
			}
			catch (AuthenticationException e)
			{
				throw new System.Security.Authentication.AuthenticationException("Invalid Credentials: " + e.Message, e);
			}
			catch (Exception e) when (e is not TimeoutException && (e.InnerException is TimeoutException || (e is IOException && e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })))
			{
				throw new TimeoutException(e.Message, e);
			}
		}
	}
}
