// Stand-in for the mail library's Exchange Web Services client. No Exchange server can be had here,
// so mailboxes live in a local folder named by MACMBOX_EWS_STORE: <store>/accounts.txt holds one
// "address password" a line, <store>/<address>/ is a mailbox, a sub-folder per mailbox folder,
// an .eml file per message. A folder's Uri is its directory path.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Aspose.Email.Clients.Exchange
{
	public class ExchangeFolderInfo
	{
		public string Uri { get; internal set; }
	}

	public class ExchangeMailboxInfo
	{
		public string RootUri { get; internal set; }
	}
}

namespace Aspose.Email.Clients.Exchange.WebService
{
	public interface IEWSClient
	{
		bool UseSlashAsFolderSeparator { get; set; }
		ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);
		bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folder);
		ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);
		ExchangeFolderInfo CreateFolder(string folderName);
		string AppendMessage(string folderUri, MailMessage message);
	}

	public static class EWSClient
	{
		// Signs in: a wrong password, an unknown address or an OAuth token is refused as the server's 401 would be.
		public static IEWSClient GetEWSClient(string mailboxUri, NetworkCredential credentials)
		{
			string store = Environment.GetEnvironmentVariable("MACMBOX_EWS_STORE");
			string accounts = store == null ? null : Path.Combine(store, "accounts.txt");
			if (accounts == null || !File.Exists(accounts))
				throw new WebException("Unable to connect to the remote server " + mailboxUri, WebExceptionStatus.ConnectFailure);
			string[] account = File.ReadLines(accounts)
				.Select(l => l.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries))
				.FirstOrDefault(a => a.Length == 2 && a[0].Equals(credentials.UserName, StringComparison.OrdinalIgnoreCase) && a[1].Trim() == credentials.Password);
			if (account == null || credentials is OAuthNetworkCredential)
				throw new WebException("The request failed with HTTP status 401: Unauthorized (" + mailboxUri + ").", WebExceptionStatus.ProtocolError);
			return new StoreClient(Path.Combine(store, account[0]));
		}

		class StoreClient : IEWSClient
		{
			readonly string root;

			public StoreClient(string root)
			{
				this.root = root;
				Directory.CreateDirectory(root);
			}

			public bool UseSlashAsFolderSeparator { get; set; }

			public ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress)
			{
				if (!Path.GetFileName(root).Equals(mailboxAddress, StringComparison.OrdinalIgnoreCase))
					throw new WebException("The request failed with HTTP status 403: Forbidden (" + mailboxAddress + ").", WebExceptionStatus.ProtocolError);
				return new ExchangeMailboxInfo { RootUri = root };
			}

			public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folder)
			{
				string path = Path.Combine(Resolve(parentFolderUri), folderName.TrimStart('/'));
				folder = Directory.Exists(path) ? new ExchangeFolderInfo { Uri = path } : null;
				return folder != null;
			}

			public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName)
			{
				string path = Path.Combine(Resolve(parentFolderUri), folderName.TrimStart('/'));
				if (Directory.Exists(path))
					throw new InvalidOperationException("A folder with the specified name already exists: " + folderName);
				Directory.CreateDirectory(path);
				return new ExchangeFolderInfo { Uri = path };
			}

			public ExchangeFolderInfo CreateFolder(string folderName)
			{
				return CreateFolder(root, folderName);
			}

			// Stores the message as the folder's next .eml file and returns that file's path.
			public string AppendMessage(string folderUri, MailMessage message)
			{
				string folder = Resolve(folderUri);
				string file = Path.Combine(folder, (Directory.GetFiles(folder, "*.eml").Length + 1).ToString("D5") + ".eml");
				message.Mime.WriteTo(file);
				return file;
			}

			// A folder Uri is its directory path; a folder name or path is no Uri, as on the server.
			string Resolve(string uri)
			{
				if (uri == null)
					throw new ArgumentNullException(nameof(uri));
				if (!uri.StartsWith(root, StringComparison.Ordinal) || !Directory.Exists(uri))
					throw new DirectoryNotFoundException("The specified folder could not be found in the store: " + uri);
				return uri;
			}
		}
	}
}
