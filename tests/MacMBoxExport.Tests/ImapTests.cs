using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Upload to IMAP, Gmail and Yahoo against the fixture's Dovecot (Gmail and Yahoo pointed at it by
	// MACMBOX_GMAIL_HOST / MACMBOX_YAHOO_HOST): first.mbox and second.mbox are scanned, ticked whole
	// and uploaded; the server's folders are read back with MailKit.
	[Collection("Dovecot")]
	public class ImapTests
	{
		static readonly MimeMessage[] FirstMails = TestMail.Three();
		static readonly MimeMessage[] SecondMails = { TestMail.Plain("Fourth plain", "dave@example.com"), TestMail.Html("Fifth html") };

		readonly DovecotFixture server;
		readonly string home = AppDriver.NewTempFolder("imap");
		string second = "second.mbox";

		public ImapTests(DovecotFixture server)
		{
			this.server = server;
		}

		// IMAP (host and port from the fields, STARTTLS): TalsaTix_<date>/<file>/Root/<folder>, or with
		// Tab3DefaultFolder the folder names alone (the PST's root, too: an empty "Root").
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ImapUploadsEachTickedFolder(bool defaultFolder)
		{
			string user = defaultFolder ? "flat@example.com" : "tree@example.com";
			var before = server.Folders(user);
			string output = Upload("IMAP", user, server.Password, server.Host, server.Port.ToString(), defaultFolder);
			AssertCompleted(output);
			var added = server.Folders(user).Except(before).ToList();
			string[] expected = { "Root", "first.mbox", "second.mbox" };
			if (!defaultFolder)
			{
				string top = Assert.Single(added, f => !f.Contains('/'));
				Assert.StartsWith("TalsaTix_", top);
				expected = new[] { top, top + "/first.mbox", top + "/first.mbox/Root", top + "/first.mbox/Root/first.mbox",
					top + "/second.mbox", top + "/second.mbox/Root", top + "/second.mbox/Root/second.mbox" };
			}
			Assert.Equal(expected, added.OrderBy(f => f, StringComparer.Ordinal));
			TestMail.AssertSame(FirstMails, server.Messages(expected[defaultFolder ? 1 : 3], user));
			TestMail.AssertSame(SecondMails, server.Messages(expected[defaultFolder ? 2 : 6], user));
		}

		// Gmail and Yahoo: port 993 (TLS from the start), the provider's domain added to a bare name.
		[Theory]
		[InlineData("Gmail", "@gmail.com")]
		[InlineData("Yahoo", "@yahoo.com")]
		public void WebMailUploadsWithTheDomainAdded(string type, string domain)
		{
			string user = "tester" + domain;
			var before = server.Folders(user);
			AssertCompleted(Upload(type, "tester", server.Password));
			string top = Assert.Single(server.Folders(user).Except(before), f => !f.Contains('/'));
			TestMail.AssertSame(FirstMails, server.Messages(top + "/first.mbox/Root/first.mbox", user));
			TestMail.AssertSame(SecondMails, server.Messages(top + "/second.mbox/Root/second.mbox", user));
		}

		// A refused login: Gmail's client reports "Invalid Credentials" (the login alert); IMAP falls
		// back to MailKit, which fails too (the connection alert). Both return to Tab31.
		[Theory]
		[InlineData("Gmail", "ALERT: Login failed |")]
		[InlineData("IMAP", "ALERT: Connection failed |")]
		public void WrongPasswordShowsTheAlertAndReturnsToTab31(string type, string alert)
		{
			string output = Upload(type, "tester@gmail.com", "wrong", type == "IMAP" ? server.Host : null, server.Port.ToString(), false, "wait TabView Tab31", "show");
			Assert.Contains(alert, output);
			Assert.Contains("tab: Tab31", AppDriver.LastShow(output));
			Assert.DoesNotContain("Conversion completed", output);
		}

		// A folder the server refuses (at the top, as Tab3DefaultFolder puts it, a name may not begin
		// with "~"): each append fails and asks Abort/Retry/Ignore; Retry makes a new client and tries
		// again (TLS from the start, which this port does not speak), Ignore goes on with the next
		// message. The other file is uploaded.
		[Fact]
		public void FailedAppendAsksToRetry()
		{
			second = "~bad.mbox";
			string output = Upload("IMAP", "retry@example.com", server.Password, server.Host, server.Port.ToString(), true, "wait StopButton Show Report", "Retry", "Ignore", "Ignore", "show");
			Assert.Equal(3, output.Split("ALERT: Message Saving failed | ").Length - 1);
			Assert.Contains("ALERT: Conversion completed successfully", output);
			TestMail.AssertSame(FirstMails, server.Messages("first.mbox", "retry@example.com"));
		}

		// The IMAP fields are checked when Export is clicked: an empty host stops on Tab31.
		[Fact]
		public void ImapWithoutHostShowsItsAlert()
		{
			string output = Upload("IMAP", server.User, server.Password, "", server.Port.ToString(), false, "show");
			Assert.Contains("ALERT: Details Missing | You have not entered IMAP host.", output);
			Assert.Contains("tab: Tab31\n", AppDriver.LastShow(output));
		}

		// Scans the two sources, ticks everything, fills the account fields and exports; the given
		// commands replace the wait for the end of the export.
		string Upload(string type, string user, string password, string host = null, string port = null, bool defaultFolder = false, params string[] then)
		{
			var commands = AppDriver.Scan(new[] { TestMail.WriteMbox(Path.Combine(home, "first.mbox"), FirstMails), TestMail.WriteMbox(Path.Combine(home, second), SecondMails) }, 0);
			commands.AddRange(AppDriver.Upload(type, user, password, defaultFolder, host, port));
			commands.AddRange(then.Length > 0 ? then : new[] { "wait StopButton Show Report", "show" });
			return AppDriver.Run(home, commands, server.Environment, TimeSpan.FromMinutes(2));
		}

		static void AssertCompleted(string output)
		{
			Assert.Contains("ALERT: Conversion completed successfully", output);
			Assert.Contains("Tab4Table[0]: \"first.mbox\" | \"3\" | \"0\" | \"0\" | \"0\" | \"Complete\"", output);
			Assert.Contains("Tab4Table[1]: \"second.mbox\" | \"2\" | \"0\" | \"0\" | \"0\" | \"Complete\"", output);
		}
	}
}
