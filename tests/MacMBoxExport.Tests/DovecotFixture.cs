using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Debian's Dovecot on 127.0.0.1, with its config, user, certificate and maildir under a temp
	// folder: Port is plain IMAP with STARTTLS, TlsPort (993, as the Gmail and Yahoo paths use it)
	// is implicit TLS. A program run trusts the test CA through SSL_CERT_FILE (see Environment).
	public sealed class DovecotFixture : IDisposable
	{
		public string Host => "127.0.0.1";
		public int Port { get; }
		public int TlsPort => 993;
		public string User => "tester@example.com";
		public string Password => "Secret-123";
		public string Folder { get; }
		public string CaFile { get; }
		readonly string conf, thumbprint;
		readonly HttpListener crlServer = new HttpListener();

		// The settings a program run needs to reach this server.
		public Dictionary<string, string> Environment => new Dictionary<string, string>
		{
			["SSL_CERT_FILE"] = CaFile,
			["MACMBOX_GMAIL_HOST"] = Host,
			["MACMBOX_YAHOO_HOST"] = Host
		};

		public DovecotFixture()
		{
			if (!File.Exists("/usr/sbin/dovecot"))
				throw new InvalidOperationException("Dovecot is missing: apt-get install -y dovecot-imapd");
			Folder = Path.Combine(Path.GetTempPath(), "dovecot-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Folder, "mail"));
			// The auth process runs as the dovecot user and reads the users file from here.
			File.SetUnixFileMode(Folder, (UnixFileMode)0x1ED);
			CaFile = Path.Combine(Folder, "ca.pem");
			// Clients check revocation (MailKit's default), so the test CA's CRL is served over HTTP.
			string crlUrl = "http://127.0.0.1:" + FreePort() + "/";
			crlServer.Prefixes.Add(crlUrl);
			thumbprint = MakeCertificates(crlUrl + "ca.crl", out byte[] crl);
			crlServer.Start();
			new Thread(() =>
			{
				while (crlServer.IsListening)
				{
					try
					{
						var ctx = crlServer.GetContext();
						ctx.Response.ContentType = "application/pkix-crl";
						ctx.Response.OutputStream.Write(crl);
						ctx.Response.Close();
					}
					catch (Exception)
					{
					}
				}
			}) { IsBackground = true }.Start();
			Port = FreePort();
			bool root = System.Environment.UserName == "root";
			string me = System.Environment.UserName;
			// Dovecot serves no mail as root, so a root run keeps the mail as nobody.
			if (root)
				Run("chown", "nobody:nogroup " + Path.Combine(Folder, "mail"));
			// Gmail and Yahoo log in as <name>@gmail.com / @yahoo.com; tests may keep apart in accounts of their own.
			File.WriteAllText(Path.Combine(Folder, "users"), string.Concat(new[] { User, "tester@gmail.com", "tester@yahoo.com", "tree@example.com", "flat@example.com", "retry@example.com" }
				.Select(u => u + ":{PLAIN}" + Password + "::::" + Folder + "::\n")));
			conf = Path.Combine(Folder, "dovecot.conf");
			File.WriteAllText(conf, $@"base_dir = {Folder}/run
state_dir = {Folder}/state
log_path = {Folder}/dovecot.log
protocols = imap
listen = {Host}
ssl = yes
ssl_cert = <{Folder}/cert.pem
ssl_key = <{Folder}/key.pem
disable_plaintext_auth = no
auth_mechanisms = plain login
default_login_user = {(root ? "dovenull" : me)}
default_internal_user = {(root ? "dovecot" : me)}
mail_uid = {(root ? "nobody" : me)}
mail_gid = {(root ? "nogroup" : Run("id", "-gn").Trim())}
passdb {{
  driver = passwd-file
  args = scheme=PLAIN {Folder}/users
}}
userdb {{
  driver = passwd-file
  args = {Folder}/users
}}
mail_location = maildir:{Folder}/mail/%u:LAYOUT=fs
namespace inbox {{
  inbox = yes
  separator = /
}}
service imap-login {{
  inet_listener imap {{
    port = {Port}
  }}
  inet_listener imaps {{
    port = {TlsPort}
    ssl = yes
  }}
}}
");
			// A server stopped just before (an earlier fixture) may still hold port 993.
			WaitPort(TlsPort, false);
			// Not through Run: the daemon keeps inherited output pipes open.
			using (var daemon = Process.Start("/usr/sbin/dovecot", "-c " + conf))
			{
				daemon.WaitForExit();
				if (daemon.ExitCode != 0)
					throw new InvalidOperationException("dovecot did not start; see " + Folder + "/dovecot.log");
			}
			if (!WaitPort(Port, true) || !WaitPort(TlsPort, true))
				throw new InvalidOperationException("dovecot does not listen; see " + Folder + "/dovecot.log");
		}

		// Waits up to 10 s until the port is open (or closed); says whether it came to that.
		bool WaitPort(int port, bool open)
		{
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using var probe = new TcpClient(Host, port);
					if (open)
						return true;
				}
				catch (SocketException)
				{
					if (!open)
						return true;
				}
				Thread.Sleep(100);
			}
			return false;
		}

		// A logged-in MailKit client (STARTTLS on Port, trusting only this server's certificate).
		public ImapClient Connect(string user = null)
		{
			var client = new ImapClient();
			client.ServerCertificateValidationCallback = (s, c, ch, e) => c.GetCertHashString() == thumbprint;
			client.Connect(Host, Port, SecureSocketOptions.StartTls);
			client.Authenticate(user ?? User, Password);
			return client;
		}

		// Full names of all folders of the test user (or of another of the accounts).
		public List<string> Folders(string user = null)
		{
			using var client = Connect(user);
			var all = client.GetFolders(client.PersonalNamespaces[0]);
			client.Disconnect(true);
			return all.Select(f => f.FullName).ToList();
		}

		// The messages of a folder (full name), in order.
		public List<MimeMessage> Messages(string folder, string user = null)
		{
			using var client = Connect(user);
			var f = client.GetFolder(folder);
			f.Open(FolderAccess.ReadOnly);
			var list = Enumerable.Range(0, f.Count).Select(i => f.GetMessage(i)).ToList();
			client.Disconnect(true);
			return list;
		}

		public void Dispose()
		{
			crlServer.Close();
			string pidFile = Path.Combine(Folder, "run", "master.pid");
			if (File.Exists(pidFile))
			{
				using var master = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim()));
				Run("kill", master.Id.ToString());
				master.WaitForExit(10000);
				WaitPort(TlsPort, false);
			}
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}

		// A test CA (written to CaFile, its empty CRL to crl) and the server's certificate for
		// 127.0.0.1 and localhost; returns the latter's thumbprint.
		string MakeCertificates(string crlUrl, out byte[] crl)
		{
			var now = DateTimeOffset.UtcNow;
			using var caKey = RSA.Create(2048);
			// A new name each run, so that no CRL cached from an earlier run is taken for this CA's.
			var caReq = new CertificateRequest("CN=MacMBoxExport Test CA " + Guid.NewGuid().ToString("N"), caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			caReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
			caReq.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
			caReq.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caReq.PublicKey, false));
			using var ca = caReq.CreateSelfSigned(now.AddDays(-1), now.AddDays(30));
			using var key = RSA.Create(2048);
			var req = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			var san = new SubjectAlternativeNameBuilder();
			san.AddIpAddress(IPAddress.Loopback);
			san.AddDnsName("localhost");
			req.CertificateExtensions.Add(san.Build());
			req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
			req.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { crlUrl }));
			using var cert = req.Create(ca, now.AddDays(-1), now.AddDays(29), RandomNumberGenerator.GetBytes(8));
			crl = new CertificateRevocationListBuilder().Build(ca, 1, now.AddDays(30), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1, now.AddDays(-1));
			File.WriteAllText(CaFile, ca.ExportCertificatePem());
			File.WriteAllText(Path.Combine(Folder, "cert.pem"), cert.ExportCertificatePem());
			File.WriteAllText(Path.Combine(Folder, "key.pem"), key.ExportPkcs8PrivateKeyPem());
			return cert.GetCertHashString();
		}

		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		static string Run(string file, string args)
		{
			using var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true });
			string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
			p.WaitForExit();
			if (p.ExitCode != 0)
				throw new InvalidOperationException(file + " " + args + " failed: " + output);
			return output;
		}
	}

	[CollectionDefinition("Dovecot")]
	public class DovecotCollection : ICollectionFixture<DovecotFixture>
	{
	}
}
