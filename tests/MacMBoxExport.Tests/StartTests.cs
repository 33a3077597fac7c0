/*
 * Drives the program through AppDriver.Run with one script per test, made of commands such as
 * "click", "rows" and "show", and then checks the text it prints. In the script, each Add click is
 * followed by the paths it is given, ending with an empty string. Rows turns the last printed
 * table into an array of quoted paths for exact comparison, while alerts are matched as plain
 * text.
 */
using Xunit;

namespace MacMBoxExport.Tests
{
	// The start and the input list of Tab1: Add Files, Add Folder, Remove, Remove All, Next.
	public class StartTests
	{
		/// <summary>
		/// The same alert is expected for Remove with no row selected and for Next with an empty
		/// list.
		/// </summary>
		const string NoSelection = "ALERT: You have not selected any files or folders.";

		/// <summary>
		/// xUnit builds a new instance for each Fact, so every test gets its own folder and no rows
		/// carry over.
		/// </summary>
		readonly string home = AppDriver.NewTempFolder("start");

		string Mbox(string name)
		{
			// Each file holds one plain mail, and the returned full path is what a table row
			// shows.
			return TestMail.WriteMbox(Path.Combine(home, "in", name), TestMail.Plain("Hello " + name));
		}

		// The rows of Tab1Table as printed by the last `show`, each as "<path>".
		static string[] Rows(string output)
		{
			// Keeps each row from its first quote on, so a row reads "\"/path\"" and the expected
			// values are wrapped in quotes to match.
			return AppDriver.LastShow(output).Split('\n').Where(l => l.StartsWith("Tab1Table[")).Select(l => l.Substring(l.IndexOf('"'))).ToArray();
		}

		[Fact]
		public void Show_OpensOnTab1AsDemoWithActivateLicence()
		{
			string output = AppDriver.Run(home, "show");
			Assert.Contains("show: window \"" + Constants.PRODUCTNAMEDEMO + "\"\ntab: Tab1\n", output);
			Assert.Contains("Tab1Table: table rows=0", output);
			Assert.Contains("ActLic: button \"Activate licence\" enabled", output);
			Assert.Contains("NextButton: button \"Next\" enabled", output);
			Assert.DoesNotContain("BackButton:", output);
		}

		[Fact]
		public void AddFiles_AddsEachMboxOnceAndRefusesOtherFiles()
		{
			string a = Mbox("a.mbox"), b = Mbox("b.mbox"), c = Mbox("c.mbox");
			string text = Path.Combine(home, "in", "notes.txt");
			File.WriteAllText(text, "Not a mail box at all\n");
			// a comes twice in the first batch and b again in the second, yet each row must appear
			// once; the text file raises an alert and adds no row.
			string output = AppDriver.Run(home, "click Tab1AddFiles", a, b, a, "", "click Tab1AddFiles", b, c, "",
				"click Tab1AddFiles", text, "", "show");
			Assert.Equal(new[] { "\"" + a + "\"", "\"" + b + "\"", "\"" + c + "\"" }, Rows(output));
			Assert.Contains("ALERT: System.FormatException: '" + text + "' is not an mbox file", output);
		}

		[Fact]
		public void AddFolder_AddsEachFolderOnce()
		{
			string one = Directory.CreateDirectory(Path.Combine(home, "one")).FullName;
			string two = Directory.CreateDirectory(Path.Combine(home, "two")).FullName;
			// one is offered a second time and must not make a third row.
			string output = AppDriver.Run(home, "click Tab1AddFolder", one, two, "", "click Tab1AddFolder", one, "", "show");
			Assert.Equal(new[] { "\"" + one + "\"", "\"" + two + "\"" }, Rows(output));
			Assert.DoesNotContain("ALERT", output);
		}

		[Fact]
		public void Remove_TakesSelectedRowsOrAlerts_RemoveAllEmpties()
		{
			string a = Mbox("a.mbox"), b = Mbox("b.mbox"), c = Mbox("c.mbox"), d = Mbox("d.mbox");
			// Rows 0 and 2 (a and c) are removed, leaving b and d. "rows Tab1Table" with no
			// indices then clears the selection, so the next Remove alerts.
			string output = AppDriver.Run(home, "click Tab1AddFiles", a, b, c, d, "", "rows Tab1Table 0 2", "click Tab1Remove", "show",
				"rows Tab1Table", "click Tab1Remove", "click Tab1RemoveAll", "show");
			// shows[1] runs from the first show up to the second, so it also holds the alert from
			// the second Remove; shows[2] is the state after Remove All.
			string[] shows = output.Split("show: window");
			Assert.Equal(new[] { "\"" + b + "\"", "\"" + d + "\"" }, Rows(shows[1]));
			Assert.Contains("> click Tab1Remove\n" + NoSelection, shows[1]);
			Assert.Contains("Tab1Table: table rows=0", shows[2]);
		}

		[Fact]
		public void Next_WithEmptyListAlertsAndStaysOnTab1()
		{
			string output = AppDriver.Run(home, "click NextButton", "show");
			Assert.Contains("> click NextButton\n" + NoSelection, output);
			Assert.Contains("tab: Tab1\n", output);
		}
	}
}
