using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Export of an mbox holding two mails, two vCard items and two iCalendar events (filed by the scan
	// into the mbox's mail folder, Contacts and Calendar) to the item-list types CSV, vCard and ICS.
	public class ItemExportTests
	{
		const string Body = "Meet at noon, \"sharp\"\nand bring the notes";
		static readonly DateTime Start = new DateTime(2024, 6, 1, 10, 0, 0, DateTimeKind.Utc);
		static readonly MimeMessage[] Mails = { TestMail.Plain("Lunch, today", body: Body), TestMail.WithAttachment("Report") };
		static readonly string[][] Contacts = { new[] { "John Smith", "john@example.com", "+1 555 0100" }, new[] { "Mary Jones", "mary@example.com", "+44 20 7946 0000" } };
		static readonly string[][] Events = { new[] { "Planning", "Room 1" }, new[] { "Review", "Room 2" } };

		// One CSV a folder under the header of its kind, a row an item; the attachment beside it.
		[Fact]
		public void CsvHoldsARowForEachItem()
		{
			string root = Export("CSV", "\"2\" | \"2\" | \"2\"");
			Assert.Equal(new[] { "Calendar/AllCalendars.csv", "Contacts/AllContacts.csv", "six.mbox/AllItems.csv", "six.mbox/Attachments/note.txt" }, Files(root));
			Assert.Equal("attached text", File.ReadAllText(Path.Combine(root, "six.mbox", "Attachments", "note.txt")));

			List<Dictionary<string, string>> mails = Csv(Path.Combine(root, "six.mbox", "AllItems.csv"), "Date,Subject,Body1,Body2,Body3,From:,To:,CC:,Attachments:,Attachments Path:");
			Assert.Equal(2, mails.Count);
			for (int i = 0; i < 2; i++)
			{
				Assert.Equal(Mails[i].Subject, mails[i]["Subject"]);
				Assert.Equal(Mails[i].Date.LocalDateTime.ToString(), mails[i]["Date"]);
				Assert.Equal(Mails[i].TextBody.TrimEnd(), mails[i]["Body1"].TrimEnd());
				Assert.Equal("alice@example.com", mails[i]["From:"]);
				Assert.Equal("bob@example.com", mails[i]["To:"]);
			}
			Assert.Equal(Body, mails[0]["Body1"].TrimEnd());
			Assert.Equal("", mails[0]["Attachments:"]);
			Assert.Equal("note.txt; ", mails[1]["Attachments:"]);
			Assert.Equal(Path.Combine(root, "six.mbox", "Attachments"), mails[1]["Attachments Path:"]);

			List<Dictionary<string, string>> contacts = Csv(Path.Combine(root, "Contacts", "AllContacts.csv"), "Title,First Name,Middle Name,Last Name,");
			Assert.Equal(2, contacts.Count);
			for (int i = 0; i < 2; i++)
			{
				Assert.Equal(Contacts[i][0], contacts[i]["First Name"] + " " + contacts[i]["Last Name"]);
				Assert.Equal(Contacts[i][1], contacts[i]["E-mail Address"]);
				Assert.Equal(Contacts[i][2], contacts[i]["Business Phone"]);
			}

			List<Dictionary<string, string>> events = Csv(Path.Combine(root, "Calendar", "AllCalendars.csv"), "Subject,Start Date,End Date,All day event,");
			Assert.Equal(2, events.Count);
			for (int i = 0; i < 2; i++)
			{
				Assert.Equal(Events[i][0], events[i]["Subject"]);
				Assert.Equal(Events[i][1], events[i]["Location"]);
				Assert.Equal(Start.AddDays(i).ToLocalTime().ToString(), events[i]["Start Date"]);
				Assert.Equal(Start.AddDays(i).AddHours(1).ToLocalTime().ToString(), events[i]["End Date"]);
			}
		}

		// A .vcf a contact named after it, or with the box on all of them in AllContacts.vcf.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void VCardHoldsEachContact(bool single)
		{
			string root = Export("vCard", "\"0\" | \"2\" | \"0\"", single ? new[] { "click Tab3SingleVCF" } : new string[0]);
			string[] files = single ? new[] { "Contacts/AllContacts.vcf" } : Contacts.Select(c => "Contacts/" + c[0] + ".vcf").ToArray();
			Assert.Equal(files, Files(root));
			List<string> cards = files.SelectMany(f => Blocks(File.ReadAllText(Path.Combine(root, f)), "VCARD")).ToList();
			Assert.Equal(2, cards.Count);
			for (int i = 0; i < 2; i++)
			{
				string[] name = Contacts[i][0].Split(' ');
				Assert.Contains("\r\nFN:" + Contacts[i][0] + "\r\n", cards[i]);
				Assert.Contains("\r\nN:" + name[1] + ";" + name[0] + ";", cards[i]);
				Assert.Matches("\r\nEMAIL[^:\r\n]*:" + Regex.Escape(Contacts[i][1]) + "\r\n", cards[i]);
				Assert.Matches("\r\nTEL[^:\r\n]*:" + Regex.Escape(Contacts[i][2]) + "\r\n", cards[i]);
			}
		}

		// Both events merged into the one VCALENDAR of AllCalendars.ics.
		[Fact]
		public void IcsMergesTheEventsIntoOneCalendar()
		{
			string root = Export("ICS", "\"0\" | \"0\" | \"2\"");
			Assert.Equal(new[] { "Calendar/AllCalendars.ics" }, Files(root));
			string ics = File.ReadAllText(Path.Combine(root, "Calendar", "AllCalendars.ics"));
			string calendar = Assert.Single(Blocks(ics, "VCALENDAR"));
			Assert.Equal(ics.Trim(), calendar.Trim());
			List<string> events = Blocks(calendar, "VEVENT");
			Assert.Equal(2, events.Count);
			for (int i = 0; i < 2; i++)
			{
				Assert.Contains("\r\nSUMMARY:" + Events[i][0] + "\r\n", events[i]);
				Assert.Contains("\r\nLOCATION:" + Events[i][1] + "\r\n", events[i]);
				Assert.Contains("\r\nDTSTART:" + Start.AddDays(i).ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\n", events[i]);
			}
		}

		// Runs the export of the whole tree (row 2, Root) and returns <dest>/<dated folder>/six.mbox/Root,
		// after checking the mail, contact and calendar counts of the status table.
		static string Export(string type, string counts, params string[] options)
		{
			string home = AppDriver.NewTempFolder("itemexport");
			var items = Mails.Concat(Contacts.Select(c => TestMail.VCard(c[0], c[1], c[2]))).Concat(Events.Select((e, i) => TestMail.Event(e[0], Start.AddDays(i), e[1])));
			string mbox = TestMail.WriteMbox(Path.Combine(home, "in", "six.mbox"), items.ToArray());
			string dest = Directory.CreateDirectory(Path.Combine(home, "out")).FullName;
			string output = AppDriver.Run(home, AppDriver.Scan(new[] { mbox }, 2).Concat(AppDriver.ExportTo(type, dest, options)));
			Assert.Contains("ALERT: Conversion completed successfully", output);
			Assert.Contains("Tab4Table[0]: \"six.mbox\" | " + counts + " | \"0\" | \"Complete\"", output);
			return Path.Combine(Assert.Single(Directory.GetDirectories(dest)), "six.mbox", "Root");
		}

		static string[] Files(string root)
		{
			return Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
		}

		// The BEGIN:<name> ... END:<name> blocks of a vCard or iCalendar text, outermost only.
		static List<string> Blocks(string text, string name)
		{
			var blocks = new List<string>();
			for (int at = text.IndexOf("BEGIN:" + name); at >= 0; at = text.IndexOf("BEGIN:" + name, at + 1))
			{
				int end = text.IndexOf("END:" + name, at);
				Assert.True(end > at, "no END:" + name);
				blocks.Add(text.Substring(at, end - at + 4 + name.Length));
				at = end;
			}
			return blocks;
		}

		// Reads a CSV file the RFC 4180 way (quoted fields may hold commas, doubled quotes and line
		// breaks), checks that its header starts with the given one and that no row is longer than the
		// header (a mail without attachments leaves out the last column), and returns the rows keyed
		// by column name.
		static List<Dictionary<string, string>> Csv(string path, string headerStart)
		{
			string text = File.ReadAllText(path);
			var rows = new List<List<string>> { new List<string>() };
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else if (c == '"')
					{
						quoted = false;
					}
					else
					{
						field.Append(c);
					}
				}
				else if (c == '"' && field.Length == 0)
				{
					quoted = true;
				}
				else if (c == ',' || c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
				{
					rows[^1].Add(field.ToString());
					field.Clear();
					if (c == '\r')
					{
						rows.Add(new List<string>());
						i++;
					}
				}
				else
				{
					Assert.False(c == '"' || c == '\n' || c == '\r', "stray " + (int)c + " in a field of " + path);
					field.Append(c);
				}
			}
			Assert.True(field.Length == 0 && rows[^1].Count == 0, "the last record of " + path + " is not ended");
			rows.RemoveAt(rows.Count - 1);
			List<string> header = rows[0];
			Assert.StartsWith(headerStart, string.Join(",", header) + ",");
			Assert.All(rows, r => Assert.InRange(r.Count, 1, header.Count));
			return rows.Skip(1).Select(r => header.Select((h, i) => (h, i)).ToDictionary(p => p.h, p => p.i < r.Count ? r[p.i] : "")).ToList();
		}
	}
}
