using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Upload to Outlook.com and Office 365 (EWS) of the ticked folders of two mbox files; the mailbox
	// is the EWS stand-in's local store (MACMBOX_EWS_STORE).
	public class ExchangeTests
	{
		const string Address = "me@outlook.com", Password = "s3cret";
		static readonly MimeMessage[] Mails = TestMail.Three();
		static readonly MimeMessage Beta = TestMail.Plain("Beta note");
		readonly string home = AppDriver.NewTempFolder("ews");

		// Each message lands as an .eml in <dated root>/<file>/Root/<folder>, or with the default
		// folders option in a folder named only after the source folder. Uploaded twice, the second
		// upload adds to the folders that the first made (the dated root is the same within a minute).
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void OutlookCom_UploadsTheTickedFoldersIntoTheMailbox(bool defaultFolders)
		{
			using (var store = new EwsStore((Address, Password)))
			{
				var again = new[] { "wait StopButton Show Report", "click BackButton", "click BackButton" }.Concat(AppDriver.Upload("Outlook.com", Address, Password, false));
				string output = Run(store, "Outlook.com", Password, defaultFolders, again.Append("wait StopButton Show Report").ToArray());
				Assert.Equal(2, output.Split("ALERT: Conversion completed successfully").Length - 1);
				var got = store.Messages(Address).Select(m => m.Folder.Replace('\\', '/') + ": " + MimeMessage.Load(m.File).Subject).ToList();
				Assert.All(got, g => Assert.StartsWith(defaultFolders ? "" : "TalsaTix_", g));
				// Without the default folders, each entry is taken from its file's folder on ("a/Root/...").
				got = got.Select(g => defaultFolders ? g : g.Substring(g.IndexOf("/Root/") - 1)).Order().ToList();
				string a = defaultFolders ? "a.mbox" : "a/Root/a.mbox", b = defaultFolders ? "b.mbox" : "b/Root/b.mbox";
				var expected = Mails.Select(m => a + ": " + m.Subject).Append(b + ": " + Beta.Subject);
				Assert.Equal(expected.Concat(expected).Order(), got);
			}
		}

		// A refused sign-in (wrong password; Office 365's interactive sign-in, which MSAL refuses here)
		// alerts, uploads nothing, even after a successful upload in the same run, and returns to
		// Tab31; an empty password is refused before the export starts.
		[Theory]
		[InlineData("Outlook.com", "wrong", "ALERT: Connection failed |", "401")]
		[InlineData("Outlook.com", null, "ALERT: Details Missing | You have not entered Outlook.com email password.", null)]
		[InlineData("Office 365", Password, "ALERT: Connection failed |", "loopback_redirect_uri")]
		public void FailedSignIn_AlertsAndReturnsToTab31(string type, string password, string alert, string logged)
		{
			using (var store = new EwsStore((Address, Password)))
			{
				var failed = AppDriver.Upload(type, Address, password, false).Concat(new[] { "wait TabView Tab31", "show" });
				string output = password == null ? Run(store, type, null, false, "wait TabView Tab31", "show")
					: Run(store, "Outlook.com", Password, false, new[] { "wait StopButton Show Report", "click BackButton", "click BackButton" }.Concat(failed).ToArray());
				Assert.Contains(alert, output);
				Assert.StartsWith(" \"" + Constants.PRODUCTNAMEDEMO + "\"\ntab: Tab31\n", AppDriver.LastShow(output));
				Assert.Equal(password == null ? 0 : Mails.Length + 1, store.Messages(Address).Count());
				if (logged != null)
				{
					Assert.Contains(logged, File.ReadAllText(Path.Combine(home, "Desktop", "TalsaTix", Constants.PRODUCTNAMEDIR, Constants.PRODUCTNAMEDIR + "ErrorLog.txt")));
				}
			}
		}

		// Scans a.mbox (three mails) and b.mbox (one), ticks each file's folder, chooses the type and
		// account on Tab3 (with or without the default folders), and clicks Export on Tab31.
		string Run(EwsStore store, string type, string password, bool defaultFolders, params string[] end)
		{
			string a = TestMail.WriteMbox(Path.Combine(home, "in", "a.mbox"), Mails);
			string b = TestMail.WriteMbox(Path.Combine(home, "in", "b.mbox"), Beta);
			var commands = AppDriver.Scan(new[] { a, b }, 3, 6).Concat(AppDriver.Upload(type, Address, password, defaultFolders));
			return AppDriver.Run(home, commands.Concat(end), store.Environment);
		}
	}
}
