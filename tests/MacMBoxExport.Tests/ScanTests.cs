/*
 * Writes mailbox inputs under a per-test temp home, drives the app through command lists and reads
 * the text of each `show` block. From that text it checks the Tab2 outline, control states and the
 * layouts of Tab3 and Tab31. ScanCommands is the shared prelude, Shows turns each block into a map
 * by control name, and Tree extracts the outline rows. Show blocks are indexed by their order in
 * the command list, so adding or removing a "show" shifts every index asserted after it. Some
 * tests also check the files written to destinations and to tmp/PDS_WizardTemp under home.
 */
using System.Text;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// The scan of Tab1's inputs into the Tab2 folder tree, the ticks on Tab2, the export-type
	// layout of Tab3 and the filters of Tab31.
	public class ScanTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh home.
		/// </summary>
		readonly string home = AppDriver.NewTempFolder("scan");

		// a.mbox (a mail, a vCard, an event), b.mbox, and a folder holding sub/Archive (an mbox
		// without extension) beside notes.txt; then Next and the scan.
		IEnumerable<string> ScanCommands(params string[] more)
		{
			// One mail, one vCard and one event in a single mbox are what give a.mbox its Contacts
			// and Calendar folders in FullTree.
			string a = TestMail.WriteMbox(Path.Combine(home, "in", "a.mbox"), TestMail.Plain("Hello A"), TestMail.VCard("Jo Doe", "jo@example.com", "+1 555 0100"),
				TestMail.Event("Review", new DateTime(2024, 6, 1, 10, 0, 0, DateTimeKind.Utc), "Room 1"));
			string b = TestMail.WriteMbox(Path.Combine(home, "in", "b.mbox"), TestMail.Plain("Hello B"));
			// Archive has no extension but is expected in the tree, while notes.txt next to it is
			// expected to be left out.
			TestMail.WriteMbox(Path.Combine(home, "in", "dir", "sub", "Archive"), TestMail.Plain("Hello C"));
			File.WriteAllText(Path.Combine(home, "in", "dir", "notes.txt"), "Not a mail box\n");
			return AppDriver.Scan(new[] { a, b, Path.Combine(home, "in", "dir") }).Concat(more);
		}

		// The lines of each `show` block, by control name (the part before ": ").
		static List<Dictionary<string, string>> Shows(string output)
		{
			// Element 0 of the split is the text before the first show, so it is skipped. For a
			// control name that appears twice in a block, the first line wins; for example
			// "NextButton: button \"Next\" enabled" maps NextButton to the text after ": ".
			return output.Split("show: window").Skip(1).Select(b => b.Split('\n').Where(l => l.Contains(": "))
				.GroupBy(l => l.Substring(0, l.IndexOf(": "))).ToDictionary(g => g.Key, g => g.First().Substring(g.Key.Length + 2))).ToList();
		}

		// The outline rows of one `show` block: "<depth> <state> <name>".
		static string Tree(string output, int show)
		{
			// show + 1 skips the text before the first block; each row keeps only what follows
			// "depth=", with quotes removed, and the rows are joined by commas.
			string block = output.Split("show: window")[show + 1];
			return string.Join(",", block.Split('\n').Where(l => l.StartsWith("Tab2OutlineView[")).Select(l => l.Substring(l.IndexOf("depth=") + 6).Replace("\"", "")));
		}

		/// <summary>
		/// Twelve rows: the Files root at depth 0, each source at depth 1, its Root at 2 and its
		/// folders at 3, all unticked. Row indices used by clicks count from this list, e.g. row 9
		/// is Archive.
		/// </summary>
		const string FullTree = "0 off Files,1 off a.mbox,2 off Root,3 off a.mbox,3 off Contacts,3 off Calendar,1 off b.mbox,2 off Root,3 off b.mbox,1 off Archive,2 off Root,3 off Archive";

		[Fact]
		public void Scan_ShowsEachSourceWithItsFolders_BackAndNextScanAgain()
		{
			// Back returns to Tab1; Next then scans again, and AppDriver.Scanned is waited on
			// before the third show.
			string output = AppDriver.Run(home, ScanCommands("show", "click BackButton", "show", "click NextButton", AppDriver.Scanned, "show"));
			Assert.Equal(FullTree, Tree(output, 0));
			// The second show block is the one taken after Back; its first line after the title is
			// the tab line.
			Assert.Equal("tab: Tab1", output.Split("show: window")[2].Split('\n')[1]);
			Assert.Equal(FullTree, Tree(output, 2));
			Assert.Equal("button \"Next\" enabled", Shows(output)[2]["NextButton"]);
			Assert.DoesNotContain("ALERT", output);
			// The count is still three after two scans of the three sources.
			Assert.Equal(3, Directory.GetFiles(Path.Combine(home, "tmp", "PDS_WizardTemp"), "*", SearchOption.AllDirectories).Length);
		}

		[Fact]
		public void Scan_ReportsAndSkipsAFileItCannotRead()
		{
			string broken = Path.Combine(home, "broken.mbox");
			// A lone From_ separator with no headers or body.
			File.WriteAllText(broken, "From alice@example.com Mon May  6 09:00:00 2024\n");
			string b = TestMail.WriteMbox(Path.Combine(home, "b.mbox"), TestMail.Plain("Hello B"));
			string output = AppDriver.Run(home, AppDriver.Scan(new[] { broken, b }).Append("show"));
			// The alert names the path and offers only OK; the scan then goes on, so b.mbox still
			// reaches the tree.
			Assert.Contains("ALERT: The file could not be read. | " + broken + " [OK]", output);
			Assert.Equal("0 off Files,1 off b.mbox,2 off Root,3 off b.mbox", Tree(output, 0));
		}

		// An mbox of 5,000 small mails, which takes a while to scan.
		string BigMbox()
		{
			string big = Path.Combine(home, "big.mbox");
			var text = new StringBuilder();
			for (int i = 0; i < 5000; i++)
			{
				// Each mail is a From_ line, two headers, a blank line and a body line, followed
				// by a blank separator line.
				text.Append("From a@example.com Mon May  6 09:00:00 2024\nFrom: a@example.com\nSubject: M" + i + "\n\nBody " + i + "\n\n");
			}
			File.WriteAllText(big, text.ToString());
			return big;
		}

		[Fact]
		public void Scan_StopsOnTab2Stop_EvenAtOnce()
		{
			string big = BigMbox();
			string b = TestMail.WriteMbox(Path.Combine(home, "b.mbox"), TestMail.Plain("Hello B"));
			// The first scan shows the busy cursor and the file it reads until it is stopped; after
			// Back, a Stop at once stops the new scan too.
			string[] stop = { "click Tab2StopButton", "Ok", "wait Tab2WaitMessage2 File(s) scanning is stopped", "show" };
			// big.mbox is listed first, so a stop while it is being read leaves nothing else
			// scanned; the two-minute timeout covers the slow scan.
			string output = AppDriver.Run(home, new[] { "click Tab1AddFiles", big, b, "", "click NextButton", "wait Tab2WaitMessage " + big, "show" }
				.Concat(stop).Concat(new[] { "click BackButton", "click NextButton" }).Concat(stop), null, TimeSpan.FromMinutes(2));
			Assert.Contains("ALERT: Aborted | Are you sure, you want to stop ? [Ok, Cancel]", output);
			var shows = Shows(output);
			// shows[0] is taken while big.mbox is still being read.
			Assert.Equal(("progress 0 running", "button \"Next\" disabled"), (shows[0]["Tab2WaitCursor"], shows[0]["NextButton"]));
			// Shows 1 and 2 follow the two stops; both trees hold only the root, including the
			// second scan, which was stopped at once.
			Assert.Equal("0 off Files|0 off Files", Tree(output, 1) + "|" + Tree(output, 2));
			Assert.Equal((false, "button \"Next\" enabled"), (shows[2].ContainsKey("Tab2WaitCursor"), shows[2]["NextButton"]));
		}

		// A scan stopped in big.mbox keeps b.mbox; each later export writes its mail, the second too.
		[Fact]
		public void StoppedScan_EachLaterExportWritesWhatTheTreeHolds()
		{
			// Here b.mbox comes before big.mbox, so it is fully scanned before the stop and stays
			// in the tree.
			string b = TestMail.WriteMbox(Path.Combine(home, "b.mbox"), TestMail.Plain("Hello B"), TestMail.Plain("Hello C"));
			string big = BigMbox();
			string[] dest = { Directory.CreateDirectory(Path.Combine(home, "dest1")).FullName, Directory.CreateDirectory(Path.Combine(home, "dest2")).FullName };
			var commands = new[] { "click Tab1AddFiles", b, big, "", "click NextButton", "wait Tab2WaitMessage " + big, "click Tab2StopButton", "Ok",
				"wait Tab2WaitMessage2 File(s) scanning is stopped", "click Tab2OutlineView 1", "show", "click NextButton" }
				.Concat(AppDriver.ExportTo("EML", dest[0])).Concat(new[] { "click BackButton", "click BackButton" }).Concat(AppDriver.ExportTo("EML", dest[1]));
			string output = AppDriver.Run(home, commands, null, TimeSpan.FromMinutes(2));
			Assert.Equal("0 off Files,1 on b.mbox,2 on Root,3 on b.mbox", Tree(output, 0));
			// Two mails in b.mbox give two .eml files in each destination, the second export
			// included.
			Assert.All(dest, d => Assert.Equal(2, Directory.GetFiles(d, "*.eml", SearchOption.AllDirectories).Length));
		}

		// Ticking a.mbox ticks its folders, unticking clears them; with nothing ticked Next alerts;
		// with Archive's folders ticked the export writes only Archive's mail and empties PDS_WizardTemp.
		[Fact]
		public void Tick_SelectsTheSourceFolders_ForNextAndTheExport()
		{
			string dest = Directory.CreateDirectory(Path.Combine(home, "dest")).FullName;
			// Row 1 is a.mbox and row 9 is Archive in FullTree; the second click on row 1 unticks
			// it before the Next that must alert.
			string output = AppDriver.Run(home, ScanCommands("click Tab2OutlineView 1", "show", "click Tab2OutlineView 1", "show", "click NextButton",
				"click Tab2OutlineView 9", "click NextButton").Concat(AppDriver.ExportTo("EML", dest)));
			// Only a.mbox's six rows change; the substring keeps the rest of FullTree, from b.mbox
			// on, unticked.
			Assert.Equal("0 off Files,1 on a.mbox,2 on Root,3 on a.mbox,3 on Contacts,3 on Calendar," + FullTree.Substring(FullTree.IndexOf("1 off b.mbox")), Tree(output, 0));
			Assert.Equal(FullTree, Tree(output, 1));
			// The empty detail leaves two spaces before [OK], and the next command follows
			// directly, because Next did not leave Tab2.
			Assert.Contains("> click NextButton\nALERT: You have not selected any files or folders. |  [OK]\n> click Tab2OutlineView 9", output);
			Assert.Contains("ALERT: Conversion completed successfully", output);
			string[] written = Directory.GetFiles(dest, "*.eml", SearchOption.AllDirectories);
			Assert.Equal("Hello C", MimeMessage.Load(Assert.Single(written)).Subject);
			// The file sits under the source's relative folder sub/Archive, then Root/Archive, and
			// is named Subject_dd-MM-yyyy.
			Assert.EndsWith(Path.Combine("sub", "Archive", "Root", "Archive", "Hello C_06-05-2024.eml"), written[0]);
			Assert.Empty(Directory.GetFiles(Path.Combine(home, "tmp", "PDS_WizardTemp"), "*", SearchOption.AllDirectories));
		}

		// What PopupExportTypeClick shows and enables, per type: destination box, naming popup,
		// CheckPST1, single-vCard box, account box (title), host/port, default-folder box, destination.
		static string Layout(Dictionary<string, string> c)
		{
			// Popup lines carry " items:" after their state, so naming looks for " enabled " with
			// a trailing space, while the checkbox test uses EndsWith; "-" marks a control that is
			// not in the block.
			return string.Join(" ", "dest=" + c.ContainsKey("Tab3Box2"), "naming=" + c.GetValueOrDefault("PopupNameCon", "").Contains(" enabled "),
				"pst=" + c.GetValueOrDefault("CheckPST1", "").EndsWith(" enabled"), "vcf=" + c.ContainsKey("Tab3SingleVCF"),
				"account=" + c.GetValueOrDefault("Tab3Box4Text", "-"), "host=" + (c.ContainsKey("Tab3Box4EditHost") && c.ContainsKey("Tab3Box4EditPort")),
				"default=" + c.ContainsKey("Tab3DefaultFolder"), "to=" + c.GetValueOrDefault("DestPathField", "-"));
		}

		[Fact]
		public void Tab3_LaysOutEachExportType_BrowseSetsTheDestination()
		{
			string profile = Path.Combine(home, ".thunderbird", "abc.default");
			Directory.CreateDirectory(Path.Combine(profile, "Mail", "Local Folders"));
			// The profile with Default=1 is what gives the Thunderbird layout its Local Folders
			// destination; the other file types default to home/Desktop.
			File.WriteAllText(Path.Combine(home, ".thunderbird", "profiles.ini"), "[Profile0]\nName=default\nIsRelative=1\nPath=abc.default\nDefault=1\n");
			string desk = "to=field \"" + Path.Combine(home, "Desktop") + "\" enabled";
			var expected = new (string, string)[]
			{
				("PST", "dest=True naming=False pst=True vcf=False account=- host=False default=False " + desk),
				("vCard", "dest=True naming=False pst=False vcf=True account=- host=False default=False " + desk),
				("ICS", "dest=True naming=False pst=False vcf=False account=- host=False default=False " + desk),
				("CSV", "dest=True naming=False pst=False vcf=False account=- host=False default=False " + desk),
				("MBOX", "dest=True naming=False pst=False vcf=False account=- host=False default=False " + desk),
				("OLM", "dest=True naming=False pst=False vcf=False account=- host=False default=False " + desk),
				("Thunderbird", "dest=True naming=False pst=False vcf=False account=- host=False default=False to=field \"" + Path.Combine(profile, "Mail", "Local Folders") + "\" enabled"),
				("IMAP", "dest=False naming=False pst=False vcf=False account=field \"Enter IMAP details\" enabled host=True default=True to=-"),
				("Gmail", "dest=False naming=False pst=False vcf=False account=field \"Enter Gmail details\" enabled host=False default=True to=-"),
				("Yahoo", "dest=False naming=False pst=False vcf=False account=field \"Enter Yahoo details\" enabled host=False default=True to=-"),
				("Outlook.com", "dest=False naming=False pst=False vcf=False account=field \"Enter Outlook.com details\" enabled host=False default=True to=-"),
				("Office 365", "dest=False naming=False pst=False vcf=False account=field \"Enter Office 365 details\" enabled host=False default=True to=-"),
				("EML", "dest=True naming=True pst=False vcf=False account=- host=False default=False " + desk),
				("PDF", "dest=True naming=True pst=False vcf=False account=- host=False default=False " + desk),
			};
			string dest = Directory.CreateDirectory(Path.Combine(home, "dest")).FullName;
			// Ticking a.mbox and pressing Next reaches Tab3; then each type is picked and shown in
			// turn, so shows[i] belongs to expected[i], and the browse show comes last.
			string output = AppDriver.Run(home, ScanCommands(new[] { "click Tab2OutlineView 1", "click NextButton" }
				.Concat(expected.SelectMany(e => new[] { "pick PopupExportType " + e.Item1, "show" }))
				.Concat(new[] { "click Tab3Box2DestBrowseButton", dest, "", "show" }).ToArray()));
			var shows = Shows(output);
			// Each side is prefixed with the type, so a failure names the type whose layout
			// differs.
			Assert.Equal(expected.Select(e => e.Item1 + ": " + e.Item2), expected.Select((e, i) => e.Item1 + ": " + Layout(shows[i])));
			Assert.Equal("field \"" + dest + "\" enabled", shows.Last()["DestPathField"]);
		}

		// The master box enables the filters; the two attachment boxes exclude each other; the
		// day popups follow the month and the year (start and end); Back goes page by page.
		[Fact]
		public void Tab31_FiltersAndDayPopups_BackPageByPage()
		{
			// Show 0 is taken before the master box is ticked and show 1 after it; ticking Only
			// after Exclude gives show 2, and ticking Exclude again gives show 3.
			var commands = new List<string> { "click Tab2OutlineView 1", "click NextButton", "click NextButton", "show", "click Tab31Check1", "show",
				"click Tab31Check1ExAttCheck", "click Tab31Check1InAttCheck", "show", "click Tab31Check1ExAttCheck", "show" };
			foreach (string p in new[] { "S", "E" })
			{
				// For each of S and E, day 31 is picked before Feb 2024, so the day becomes 29; in
				// 2023 it becomes 28; back in 2024 it stays 28 while 29 returns to the list.
				commands.AddRange(new[] { "pick " + p + "Date 31", "pick " + p + "Year 2024", "pick " + p + "Month Feb", "show", "pick " + p + "Year 2023", "show",
					"pick " + p + "Year 2024", "show", "pick " + p + "Month Apr", "show" });
			}
			commands.AddRange(new[] { "click Tab31Check1", "show", "click BackButton", "show", "click BackButton", "show", "click BackButton", "show" });
			var shows = Shows(AppDriver.Run(home, ScanCommands(commands.ToArray())));
			string[] filters = { "Tab31Check1DateRangeCheck", "SDate", "EMonth", "Tab31Check1FromText", "Tab31Check1ToCheck", "Tab31Check1SubText", "Tab31Check1ExEmFolCheck", "Tab31Check1ExFolText", "Tab31Check1ExAttCheck", "Tab31Check1InAttCheck" };
			Assert.All(filters, f => Assert.EndsWith("disabled", shows[0][f].Split(" items:")[0]));
			Assert.All(filters, f => Assert.EndsWith(" enabled", shows[1][f].Split(" items:")[0]));
			Assert.Equal(("checkbox \"Exclude mails with attachments\" off enabled", "checkbox \"Only mails with attachments\" on enabled"), (shows[2]["Tab31Check1ExAttCheck"], shows[2]["Tab31Check1InAttCheck"]));
			Assert.Equal(("checkbox \"Exclude mails with attachments\" on enabled", "checkbox \"Only mails with attachments\" off enabled"), (shows[3]["Tab31Check1ExAttCheck"], shows[3]["Tab31Check1InAttCheck"]));
			string days = string.Join("|", Enumerable.Range(1, 27));
			for (int i = 0; i < 2; i++)
			{
				string day = i == 0 ? "SDate" : "EDate";
				// The "*" marks the selected day; the S checks use shows 4 to 7 and the E checks
				// use shows 8 to 11.
				Assert.Equal("popup \"29\" enabled items: " + days + "|28|*29", shows[4 + 4 * i][day]);
				Assert.Equal("popup \"28\" enabled items: " + days + "|*28", shows[5 + 4 * i][day]);
				Assert.Equal("popup \"28\" enabled items: " + days + "|*28|29", shows[6 + 4 * i][day]);
				Assert.Equal("popup \"28\" enabled items: " + days + "|*28|29|30|31", shows[7 + 4 * i][day]);
			}
			// Show 12 follows the unticking of the master box, which disables the filters again.
			Assert.All(filters, f => Assert.EndsWith("disabled", shows[12][f].Split(" items:")[0]));
			// Three Back clicks from Tab31 step through Tab3, Tab2 and Tab1 one page at a time.
			Assert.Equal(new[] { "Tab3", "Tab2", "Tab1" }, shows.Skip(13).Select(s => s["tab"]));
			// The Tab2 page reached by Back still lists all twelve rows of FullTree.
			Assert.Equal("outline rows=12 enabled", shows[14]["Tab2OutlineView"]);
		}
	}
}
