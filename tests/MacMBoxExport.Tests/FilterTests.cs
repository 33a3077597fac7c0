using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Tab31's filters, the demo edition's limit, Tab4 while and after an export runs, Stop and Show
	// Report. Sources are exported to EML; the mbox of 30 mails: mail i is sent by alice, carol or
	// dave (i % 3), to bob or erin (i % 2), is titled "Invoice i" when i % 4 == 0 else "Note i", is
	// dated 1 Jan 2024 12:00 UTC + i days and has an attachment when i % 5 == 0.
	public class FilterTests
	{
		static readonly string[] Senders = { "alice@example.com", "carol@example.com", "dave@example.com" };

		readonly string home = AppDriver.NewTempFolder("filter");
		readonly string dest;

		public FilterTests()
		{
			dest = Directory.CreateDirectory(Path.Combine(home, "out")).FullName;
		}

		static string Subject(int i)
		{
			return (i % 4 == 0 ? "Invoice " : "Note ") + i;
		}

		string Thirty()
		{
			var mails = Enumerable.Range(0, 30).Select(i =>
			{
				string from = Senders[i % 3], to = i % 2 == 0 ? "bob@example.com" : "erin@example.com";
				DateTime date = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc).AddDays(i);
				return i % 5 == 0 ? TestMail.WithAttachment(Subject(i), "a.bin", "data", from, to, date) : TestMail.Plain(Subject(i), from, to, date);
			});
			return TestMail.WriteMbox(Path.Combine(home, "in", "thirty.mbox"), mails.ToArray());
		}

		// Each filter alone, checked against the mails it must let through. The date range starts and
		// ends on days that have a mail (both ends included); the texts differ in case from the mails'.
		static readonly Dictionary<string, (string[] Commands, Func<int, bool> Keep)> Filters = new()
		{
			["date range"] = (new[] { "click Tab31Check1DateRangeCheck", "pick SYear 2024", "pick SMonth Jan", "pick SDate 5", "pick EYear 2024", "pick EMonth Jan", "pick EDate 9" }, i => i >= 4 && i <= 8),
			["from"] = (new[] { "click Tab31Check1FromCheck", "type Tab31Check1FromText CAROL" }, i => i % 3 == 1),
			["to"] = (new[] { "click Tab31Check1ToCheck", "type Tab31Check1ToText Erin@Example" }, i => i % 2 == 1),
			["subject"] = (new[] { "click Tab31Check1SubCheck", "type Tab31Check1SubText invoice" }, i => i % 4 == 0),
			["exclude attachments"] = (new[] { "click Tab31Check1ExAttCheck" }, i => i % 5 != 0),
			["only attachments"] = (new[] { "click Tab31Check1InAttCheck" }, i => i % 5 == 0),
		};

		[Theory]
		[InlineData("date range")]
		[InlineData("from")]
		[InlineData("to")]
		[InlineData("subject")]
		[InlineData("exclude attachments")]
		[InlineData("only attachments")]
		public void EachFilterExportsJustTheMailsItLetsThrough(string filter)
		{
			string output = Export(new[] { Thirty() }, new[] { 1 }, Filters[filter].Commands);
			var expected = Enumerable.Range(0, 30).Where(Filters[filter].Keep).Select(Subject).ToList();
			Assert.Contains("Tab4Table[0]: \"thirty.mbox\" | \"" + expected.Count + "\" | \"0\" | \"0\" | \"0\" | \"Complete\"", output);
			Assert.Equal(expected.OrderBy(s => s), Subjects(RunFolder("thirty.mbox", "Root", "thirty.mbox")).OrderBy(s => s));
		}

		// A ticked filter without its text, or a start after the end: an alert, and the user stays on
		// Tab31 with nothing written.
		[Theory]
		[InlineData("Please enter the text for the Subject filter.", "click Tab31Check1SubCheck")]
		[InlineData("The start date is later than the end date.", "click Tab31Check1DateRangeCheck", "pick SYear 2024", "pick EYear 2023")]
		public void AnIncompleteFilterAlertsAndStaysOnTab31(string alert, params string[] filter)
		{
			string mbox = TestMail.WriteMbox(Path.Combine(home, "in", "three.mbox"), TestMail.Three());
			string output = Export(new[] { mbox }, new[] { 1 }, filter, "show");
			Assert.Contains("ALERT: Details Missing | " + alert, output);
			Assert.Contains("tab: Tab31\n", AppDriver.LastShow(output));
			Assert.Empty(Directory.GetFileSystemEntries(dest));
		}

		// The names in the box are matched in each folder's tree path: "a.mbox" skips the mail folder
		// of a.mbox (Root/a.mbox), not that of b.mbox.
		[Fact]
		public void AnExcludedFolderIsSkipped()
		{
			string a = TestMail.WriteMbox(Path.Combine(home, "in", "a.mbox"), TestMail.Three());
			string b = TestMail.WriteMbox(Path.Combine(home, "in", "b.mbox"), TestMail.Three());
			string output = Export(new[] { a, b }, new[] { 0 }, new[] { "click Tab31Check1ExFolCheck", "type Tab31Check1ExFolText a.mbox" });
			Assert.Contains("Tab4Table[0]: \"a.mbox\" | \"0\"", output);
			Assert.Contains("Tab4Table[1]: \"b.mbox\" | \"3\"", output);
			Assert.False(Directory.Exists(RunFolder("a.mbox", "Root", "a.mbox")));
			Assert.Equal(TestMail.Three().Select(m => m.Subject).OrderBy(s => s), Subjects(RunFolder("b.mbox", "Root", "b.mbox")).OrderBy(s => s));
		}

		// Root holds no item: ticked alone (its mail folder unticked), it gets no folder with "Exclude
		// empty folders" on; then Back, the box off and Export again: now it gets one (an empty folder).
		[Fact]
		public void ExcludeEmptyFoldersWritesNoFolderForAnEmptyTickedOne()
		{
			string mbox = TestMail.WriteMbox(Path.Combine(home, "in", "three.mbox"), TestMail.Three());
			string output = Export(new[] { mbox }, new[] { 2, 3 }, new[] { "click Tab31Check1ExEmFolCheck" }, "wait StopButton Show Report",
				"click BackButton", "click Tab31Check1ExEmFolCheck", "click NextButton", "wait StopButton Show Report", "show");
			Assert.Equal(2, output.Split("ALERT: Conversion completed successfully").Length - 1);
			Assert.Empty(Directory.GetFiles(Assert.Single(Directory.GetDirectories(dest, "Root", SearchOption.AllDirectories)), "*", SearchOption.AllDirectories));
		}

		// Without filters the demo writes 25 of the 30 mails; Tab4 shows the source, its counts and
		// "Complete", the alert names the destination, and Show Report opens SavingLog.txt, which holds
		// the run (xdg-open is a fake that notes what it is asked to open).
		[Fact]
		public void TheDemoWrites25Of30AndShowReportOpensTheLogOfTheRun()
		{
			string mbox = Thirty();
			string output = Export(new[] { mbox }, new[] { 1 }, new string[0], AppDriver.FakeOpener(home), "wait StopButton Show Report", "show", "click StopButton");
			Assert.Contains("ALERT: Conversion completed successfully | Output: " + dest + "/", output);
			Assert.Contains("Tab4Table[0]: \"thirty.mbox\" | \"25\" | \"0\" | \"0\" | \"0\" | \"Complete\"", output);
			Assert.Contains("StopButton: button \"Show Report\" enabled", output);
			foreach (string field in new[] { "Tab4StatusText: field \"" + mbox, "Tab4StatusText2: field \"Root/thirty.mbox", "Tab4FileCountStatusText: field \"1/1", "Tab4FolderCountStatusText: field \"2/2", "Tab4ItemCountStatusText: field \"25/30" })
			{
				Assert.Contains(field + "\"", output);
			}
			Assert.Contains("Tab4ProgressBar: progress 100 stopped", output);
			Assert.Equal(25, Subjects(RunFolder("thirty.mbox", "Root", "thirty.mbox")).Distinct().Count());
			string log = Path.Combine(home, "Desktop", "TalsaTix", "MacMBoxExport", "SavingLog.txt");
			Assert.Equal(new[] { log }, AppDriver.Opened(home, 1));
			string report = File.ReadAllText(log);
			Assert.Contains("Saving Type : EML", report);
			Assert.Contains("Total Messages Converted : 25/30", report);
			Assert.Contains("Conversion completed successfully", report);
		}

		// Stop, pressed once the first source is under way, and Ok: the run ends, aborted. While it runs
		// the close button and Back are disabled; after it they are enabled and Stop reads Show Report.
		[Fact]
		public void StopWithOkEndsTheRunAsAborted()
		{
			string output = Export(new[] { Thirty() }, new[] { 1 }, new string[0], "wait Tab4FileCountStatusText 1/1", "show", "click StopButton", "Ok", "wait StopButton Show Report", "show");
			string[] shows = output.Split("> show");
			Assert.Contains("BackButton: button \"Back\" disabled\nStopButton: button \"Stop\" enabled", shows[1]);
			Assert.Contains("CloseButton: button \"Close\" disabled", shows[1]);
			Assert.Contains("ALERT: Aborted | Are you sure, you want to stop ? [Ok, Cancel]", output);
			Assert.Contains("ALERT: Conversion aborted", output);
			Assert.Matches("Tab4Table\\[0\\]: \"thirty.mbox\" \\| .* \\| \"aborted\"", shows[2]);
			Assert.Contains("BackButton: button \"Back\" enabled\nStopButton: button \"Show Report\" enabled", shows[2]);
			Assert.Contains("CloseButton: button \"Close\" enabled", shows[2]);
			Assert.True(Directory.GetFiles(dest, "*.eml", SearchOption.AllDirectories).Length < 25);
			Assert.Contains("Conversion aborted.", File.ReadAllText(Path.Combine(home, "Desktop", "TalsaTix", "MacMBoxExport", "SavingLog.txt")));
		}

		string Export(string[] mboxes, int[] ticks, string[] filters, params string[] end)
		{
			return Export(mboxes, ticks, filters, null, end);
		}

		// Adds the mboxes, scans, ticks the rows, picks EML and the destination, applies the filters
		// (if any) and presses Export; then the end commands (by default: wait for the end, show).
		string Export(string[] mboxes, int[] ticks, string[] filters, Dictionary<string, string> env, params string[] end)
		{
			var commands = AppDriver.Scan(mboxes, ticks);
			commands.AddRange(new[] { "pick PopupExportType EML", "click Tab3Box2DestBrowseButton", dest, "", "click NextButton" });
			if (filters.Length > 0)
			{
				commands.Add("click Tab31Check1");
				commands.AddRange(filters);
			}
			commands.Add("click NextButton");
			commands.AddRange(end.Length > 0 ? end : new[] { "wait StopButton Show Report", "show" });
			return AppDriver.Run(home, commands, env);
		}

		// <dest>/<the run's dated folder>/<parts>
		string RunFolder(params string[] parts)
		{
			return Path.Combine(new[] { Assert.Single(Directory.GetDirectories(dest)) }.Concat(parts).ToArray());
		}

		static IEnumerable<string> Subjects(string folder)
		{
			return Directory.GetFiles(folder, "*.eml").Select(f => MimeMessage.Load(f).Subject).ToList();
		}
	}
}
