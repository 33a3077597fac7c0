using System.IO.Compression;
using System.Xml.Linq;
using Aspose.Email.Storage.Pst;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Export to the mailbox types (PST, MBOX, Thunderbird, OLM) of two sources ticked whole on Tab2:
	// first.mbox, added as a file (three mails and two vCards), and second.mbox, found in the
	// sub-folder "sub" of an added folder (two mails with a same-named attachment). Each output is read
	// back with a reader of its format.
	public class MailboxExportTests
	{
		static readonly MimeMessage[] FirstMails = TestMail.Three();
		static readonly MimeMessage[] Contacts = { TestMail.VCard("Jane Roe", "jane@roe.example", "555-0101"), TestMail.VCard("John Doe", "john@doe.example", "555-0202") };
		static readonly MimeMessage[] SecondMails = { TestMail.WithAttachment("Fourth & <plain>", "a&b \"c\".txt", "fourth text", "dave&co@example.com"), TestMail.WithAttachment("Fifth attached", "a&b \"c\".txt", "fifth text") };

		readonly string home = AppDriver.NewTempFolder("mboxexport");

		// One PST for the run (a folder per source: <relative dir>/<file name>, then the source's
		// folders), or one PST a source beside where its output would go.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PstHoldsTheFoldersAndMessagesOfEachSource(bool onePerSource)
		{
			string run = Export("PST", onePerSource ? new[] { "click CheckPST1" } : new string[0]);
			var folders = new SortedDictionary<string, string>();
			foreach (string pst in Directory.GetFiles(run, "*.pst", SearchOption.AllDirectories))
			{
				using (PersonalStorage store = PersonalStorage.FromFile(pst, false))
				{
					ReadFolders(store, store.RootFolder, Path.GetRelativePath(run, pst), folders);
				}
			}
			string pst1 = Path.GetFileName(Directory.GetFiles(run, "*.pst").Single()) + "/";
			string first = onePerSource ? "first.pst/" : pst1 + "first.mbox/";
			string second = onePerSource ? "sub/second.pst/" : pst1 + "sub/second.mbox/";
			var expected = new SortedDictionary<string, string>
			{
				[first + "Root/first.mbox"] = "IPF.Note: " + Subjects(FirstMails),
				[first + "Root/Contacts"] = "IPF.Contact: " + Subjects(Contacts),
				[second + "Root/second.mbox"] = "IPF.Note: " + Subjects(SecondMails),
			};
			Assert.Equal(expected, folders);
		}

		// One .mbox for each selected folder that has items, in <source>/Root/<folder>/.
		[Fact]
		public void MboxWritesAnMboxForEachFolderWithItems()
		{
			string run = Export("MBOX");
			Assert.Equal(new[] { "first.mbox/Root/first.mbox/first.mbox.mbox", "sub/second.mbox/Root/second.mbox/second.mbox.mbox" },
				Directory.GetFiles(run, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(run, f)).OrderBy(f => f));
			TestMail.AssertSame(FirstMails, ReadMbox(Path.Combine(run, "first.mbox/Root/first.mbox/first.mbox.mbox")));
			TestMail.AssertSame(SecondMails, ReadMbox(Path.Combine(run, "sub/second.mbox/Root/second.mbox/second.mbox.mbox")));
		}

		// Thunderbird: the default profile's Local Folders get the TalsaTix_<date> mbox and its .sbd
		// tree, an (empty) mbox and a .sbd folder for each level, the mails in the deepest mbox files.
		[Fact]
		public void ThunderbirdWritesAnSbdTreeIntoTheDefaultProfile()
		{
			string local = Profile();
			Export("Thunderbird");
			string top = Path.GetFileName(Assert.Single(Directory.GetFiles(local)));
			Assert.StartsWith("TalsaTix_", top);
			string[] files = { "", ".sbd/first.mbox", ".sbd/first.mbox.sbd/Root", ".sbd/first.mbox.sbd/Root.sbd/first.mbox",
				".sbd/sub", ".sbd/sub.sbd/second.mbox", ".sbd/sub.sbd/second.mbox.sbd/Root", ".sbd/sub.sbd/second.mbox.sbd/Root.sbd/second.mbox" };
			Assert.Equal(files.Select(f => top + f).OrderBy(f => f), Directory.GetFiles(local, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(local, f)).OrderBy(f => f));
			TestMail.AssertSame(FirstMails, ReadMbox(Path.Combine(local, top + files[3])));
			TestMail.AssertSame(SecondMails, ReadMbox(Path.Combine(local, top + files[7])));
		}

		// A Thunderbird tree as the source ("Inbox" beside "Inbox.sbd/Sub"): the output's Inbox.sbd is
		// a folder, so Sub's empty level file cannot be made there; each source still exports once.
		[Fact]
		public void ThunderbirdTakesAThunderbirdTree()
		{
			string local = Profile();
			string tree = Path.Combine(home, "in", "tree");
			TestMail.WriteMbox(Path.Combine(tree, "Inbox"), FirstMails);
			TestMail.WriteMbox(Path.Combine(tree, "Inbox.sbd", "Sub"), SecondMails);
			string output = AppDriver.Run(home, AppDriver.Scan(new[] { tree }, 0).Concat(AppDriver.ExportTo("Thunderbird", null)));
			Assert.Contains("ALERT: Conversion completed successfully", output);
			Assert.Contains("Tab4Table[0]: \"Inbox\" | \"3\" | \"0\" | \"0\" | \"0\" | \"Complete\"", output);
			Assert.Contains("Tab4Table[1]: \"Sub\" | \"2\" | \"0\" | \"0\" | \"0\" | \"Complete\"", output);
			string top = Assert.Single(Directory.GetDirectories(local));
			TestMail.AssertSame(SecondMails, ReadMbox(Path.Combine(top, "Inbox.sbd.sbd/Sub.sbd/Root.sbd/Sub")));
		}

		[Fact]
		public void ThunderbirdWithoutAProfileShowsTheHelp()
		{
			string output = Run("pick PopupExportType Thunderbird", "show");
			Assert.Contains("ALERT: " + Constants.TAB3_TB_HELP_TEXT + " | ", output);
			Assert.Contains("DestPathField: field \"\"", output);
			Assert.Contains("Tab3Box2THelp: button", output);
		}

		// OLM: a ZIP whose Local/com.microsoft.__Messages tree holds a message XML a mail (its dates in
		// ISO form, each attachment in its own file) and whose Local/Address Book/Contacts.xml holds the
		// contacts; the staging folder is removed.
		[Fact]
		public void OlmIsAZipOfTheMessagesAndTheContacts()
		{
			string run = Export("OLM");
			string olm = Assert.Single(Directory.GetFiles(run, "*", SearchOption.AllDirectories));
			Assert.Matches(@"^Outlook for Mac Archive_\d\d-\d\d-\d{4} \d\d-\d\d\.olm$", Path.GetFileName(olm));
			using (ZipArchive zip = ZipFile.OpenRead(olm))
			{
				var mails = zip.Entries.Where(e => e.Name.StartsWith("message_")).ToDictionary(e => e.FullName, e => XDocument.Load(e.Open()).Root.Element("email"));
				Assert.All(mails.Keys, k => Assert.StartsWith("Local/com.microsoft.__Messages/", k));
				MimeMessage[] all = FirstMails.Concat(SecondMails).ToArray();
				Assert.Equal(all.Select(m => m.Subject).OrderBy(s => s), mails.Values.Select(m => (string)m.Element("OPFMessageCopySubject")).OrderBy(s => s));
				foreach (MimeMessage m in all)
				{
					XElement x = mails.Values.Single(e => (string)e.Element("OPFMessageCopySubject") == m.Subject);
					Assert.Contains(m.TextBody?.Trim() ?? "Html body of <b>", (string)x.Element(m.TextBody != null ? "OPFMessageCopyBody" : "OPFMessageCopyHTMLBody"));
					Assert.Equal(m.From.Mailboxes.First().Address, (string)x.Element("OPFMessageCopyFromAddresses").Element("emailAddress").Attribute("OPFContactEmailAddressAddress"));
					Assert.All(new[] { "SentTime", "ReceivedTime", "ModDate" }, t => Assert.Equal(m.Date.LocalDateTime.ToString("s"), (string)x.Element("OPFMessageCopy" + t)));
					Assert.Equal(m.Attachments.Select(a => a.ContentDisposition.FileName + ": " + ((TextPart)a).Text), x.Descendants("messageAttachment").Select(a =>
						(string)a.Attribute("OPFAttachmentName") + ": " + new StreamReader(zip.GetEntry((string)a.Attribute("OPFAttachmentURL")).Open()).ReadToEnd()));
				}
				XElement contacts = XDocument.Load(zip.GetEntry("Local/Address Book/Contacts.xml").Open()).Root;
				Assert.Equal("2", (string)contacts.Attribute("elementCount"));
				Assert.Equal(new[] { "Jane Roe jane@roe.example 555-0101", "John Doe john@doe.example 555-0202" }, contacts.Elements("contact").Select(c =>
					c.Element("OPFContactCopyFirstName").Value + " " + c.Element("OPFContactCopyLastName").Value + " " +
					c.Descendants("contactEmailAddress").First().Attribute("OPFContactEmailAddressAddress").Value + " " + c.Element("OPFContactCopyBusinessPhone").Value));
			}
		}

		// A destination that takes no files (/proc): the one PST of the run alerts and goes back to
		// Tab31; one PST a source marks each source Failed; an OLM that cannot be packed fails the run.
		[Theory]
		[InlineData("PST", "wait TabView Tab31", "ALERT: Error in creating pst file. |", "tab: Tab31")]
		[InlineData("PST", "wait StopButton Show Report", "Tab4Table[0]: \"first.mbox\" | \"0\" | \"0\" | \"0\" | \"0\" | \"Failed\"", "Tab4Table[1]: \"second.mbox\" | \"0\" | \"0\" | \"0\" | \"0\" | \"Failed\"", "click CheckPST1")]
		[InlineData("OLM", "wait StopButton Show Report", "ALERT: Conversion failed |", "tab: Tab4")]
		public void UnwritableDestinationFails(string type, string wait, string expected, string expected2, params string[] options)
		{
			string output = Run(options.Prepend("pick PopupExportType " + type).Concat(new[] { "click Tab3Box2DestBrowseButton", "/proc", "", "click NextButton", "click NextButton", wait, "show" }).ToArray());
			Assert.Contains(expected, output);
			Assert.Contains(expected2, AppDriver.LastShow(output));
		}

		// Scans the two sources, ticks everything, picks the type (then the options) and, but for
		// Thunderbird, browses to <home>/out; returns the run's dated folder.
		string Export(string type, params string[] options)
		{
			string dest = Directory.CreateDirectory(Path.Combine(home, "out")).FullName;
			string output = Run(AppDriver.ExportTo(type, type == "Thunderbird" ? null : dest, options).ToArray());
			Assert.Contains("ALERT: Conversion completed successfully", output);
			Assert.Contains("Tab4Table[0]: \"first.mbox\" | \"3\" | \"" + (type == "PST" || type == "OLM" ? 2 : 0) + "\" | \"0\" | \"0\" | \"Complete\"", output);
			Assert.Contains("Tab4Table[1]: \"second.mbox\" | \"2\" | \"0\" | \"0\" | \"0\" | \"Complete\"", output);
			return type == "Thunderbird" ? null : Assert.Single(Directory.GetDirectories(dest));
		}

		// Scans the two sources, ticks everything and goes to Tab3; then the given commands.
		string Run(params string[] then)
		{
			string first = TestMail.WriteMbox(Path.Combine(home, "in", "first.mbox"), FirstMails.Concat(Contacts).ToArray());
			TestMail.WriteMbox(Path.Combine(home, "in", "folder", "sub", "second.mbox"), SecondMails);
			return AppDriver.Run(home, AppDriver.Scan(new[] { first, Path.Combine(home, "in", "folder") }, 0).Concat(then));
		}

		// A Thunderbird profile whose default holds the Local Folders that are returned.
		string Profile()
		{
			string tb = Path.Combine(home, ".thunderbird");
			string local = Path.Combine(tb, "xyz.default", "Mail", "Local Folders");
			Directory.CreateDirectory(local);
			Directory.CreateDirectory(Path.Combine(tb, "abc.other", "Mail", "Local Folders"));
			File.WriteAllText(Path.Combine(tb, "profiles.ini"), "[General]\nStartWithLastProfile=1\n\n[Profile1]\nName=other\nIsRelative=1\nPath=abc.other\n\n" +
				"[Profile0]\nName=default\nIsRelative=1\nPath=xyz.default\nDefault=1\n");
			return local;
		}

		// Each folder that holds items, by path in the PST (after its file's path), as "<class>: <subjects>".
		static void ReadFolders(PersonalStorage store, FolderInfo folder, string path, IDictionary<string, string> folders)
		{
			if (folder.ContentCount > 0)
			{
				folders[path] = folder.ContainerClass + ": " + string.Join(" | ", folder.GetContents(0, folder.ContentCount).Select(m => store.ExtractMessage(m).Subject));
			}
			foreach (FolderInfo sub in folder.GetSubFolders())
			{
				ReadFolders(store, sub, path + "/" + sub.DisplayName, folders);
			}
		}

		static string Subjects(IEnumerable<MimeMessage> messages)
		{
			return string.Join(" | ", messages.Select(m => m.Subject));
		}

		static List<MimeMessage> ReadMbox(string path)
		{
			var list = new List<MimeMessage>();
			using (FileStream stream = File.OpenRead(path))
			{
				var parser = new MimeParser(stream, MimeFormat.Mbox);
				while (!parser.IsEndOfStream)
				{
					list.Add(parser.ParseMessage());
				}
			}
			return list;
		}
	}
}
