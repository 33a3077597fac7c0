/*
 * Builds MimeKit messages that share Head's default sender, recipient and date, and writes them
 * into mbox files for the program to read. Each message gets a "From " separator line, LF line
 * ends, ">From " escaping and a blank line after it. AssertSame compares the mails read back
 * against those written, field by field and in order.
 */
using System.Text;
using MimeKit;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Builds the small mbox files that the tests feed to the program, and compares the mails read back.
	public static class TestMail
	{
		public static MimeMessage Plain(string subject, string from = "alice@example.com", string to = "bob@example.com", DateTime? date = null, string body = null)
		{
			var m = Head(subject, from, to, date);
			// A null body falls back to a text naming the subject, so each mail's text differs.
			m.Body = new TextPart("plain") { Text = body ?? "Plain body of " + subject };
			return m;
		}

		public static MimeMessage Html(string subject, string from = "alice@example.com", string to = "bob@example.com", DateTime? date = null)
		{
			var m = Head(subject, from, to, date);
			m.Body = new TextPart("html") { Text = "<html><body><p>Html body of <b>" + subject + "</b></p></body></html>" };
			return m;
		}

		public static MimeMessage WithAttachment(string subject, string fileName = "note.txt", string content = "attached text", string from = "alice@example.com", string to = "bob@example.com", DateTime? date = null)
		{
			var m = Head(subject, from, to, date);
			var b = new BodyBuilder { TextBody = "Body with attachment " + subject };
			b.Attachments.Add(fileName, Encoding.UTF8.GetBytes(content));
			m.Body = b.ToMessageBody();
			return m;
		}

		public static MimeMessage VCard(string name, string email, string phone)
		{
			var m = Head("Contact " + name, "alice@example.com", "bob@example.com", null);
			// The last word becomes the family name and the first the given name; a one-word name
			// fills both.
			var parts = name.Split(' ');
			m.Body = new TextPart("vcard")
			{
				Text = "BEGIN:VCARD\r\nVERSION:3.0\r\nN:" + parts[parts.Length - 1] + ";" + parts[0] + ";;;\r\nFN:" + name +
					"\r\nEMAIL;TYPE=INTERNET:" + email + "\r\nTEL;TYPE=WORK:" + phone + "\r\nEND:VCARD\r\n"
			};
			return m;
		}

		public static MimeMessage Event(string summary, DateTime start, string location)
		{
			var m = Head("Invitation " + summary, "alice@example.com", "bob@example.com", null);
			// A new Guid makes the UID differ on every call.
			m.Body = new TextPart("calendar")
			{
				Text = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Tests//EN\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\nUID:" + Guid.NewGuid() +
					"\r\nSUMMARY:" + summary + "\r\nLOCATION:" + location + "\r\nDTSTART:" + start.ToString("yyyyMMdd'T'HHmmss'Z'") +
					"\r\nDTEND:" + start.AddHours(1).ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\nORGANIZER:mailto:alice@example.com\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"
			};
			return m;
		}

		// The three messages of the export tests: one plain, one HTML, one with an attachment.
		public static MimeMessage[] Three()
		{
			// The dates are one day apart, so any reordering shows up in AssertSame.
			return new[]
			{
				Plain("First plain", date: new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc)),
				Html("Second html", "carol@example.com", date: new DateTime(2024, 3, 2, 11, 30, 0, DateTimeKind.Utc)),
				WithAttachment("Third attached", date: new DateTime(2024, 3, 3, 12, 45, 0, DateTimeKind.Utc)),
			};
		}

		public static string WriteMbox(string path, params MimeMessage[] messages)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var stream = File.Create(path))
			{
				foreach (var m in messages)
				{
					var head = Encoding.ASCII.GetBytes("From " + m.From.Mailboxes.First().Address + " " + m.Date.UtcDateTime.ToString("ddd MMM d HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture) + "\n");
					stream.Write(head);
					var body = new MemoryStream();
					m.WriteTo(FormatOptions.Default, body);
					// Turns line ends into LF whatever the writer used, and escapes body lines
					// that begin with "From " so they are not read as a new message.
					var text = Encoding.UTF8.GetString(body.ToArray()).Replace("\r\n", "\n").Replace("\nFrom ", "\n>From ");
					// Trailing newlines are trimmed first, so each message ends with exactly one
					// blank line before the next separator.
					stream.Write(Encoding.UTF8.GetBytes(text.TrimEnd('\n') + "\n\n"));
				}
			}
			return path;
		}

		// The mails read back match the ones sent: subject, sender, date, bodies, attachment names, in order.
		public static void AssertSame(MimeMessage[] expected, List<MimeMessage> actual)
		{
			// Bodies are compared with trailing whitespace trimmed, since the mbox round trip may
			// change the final newline; attachment names are joined in their order.
			Func<MimeMessage, (string, string, DateTimeOffset, string, string, string)> key = m => (m.Subject, m.From.ToString(), m.Date, m.TextBody?.TrimEnd(),
				m.HtmlBody?.TrimEnd(), string.Join(",", m.Attachments.Select(a => a.ContentDisposition.FileName)));
			// Comparing the sequences checks both count and order.
			Assert.Equal(expected.Select(key), actual.Select(key));
		}

		static MimeMessage Head(string subject, string from, string to, DateTime? date)
		{
			var m = new MimeMessage();
			m.From.Add(MailboxAddress.Parse(from));
			m.To.Add(MailboxAddress.Parse(to));
			m.Subject = subject;
			// Without a date, the mail is dated 2024-05-06 09:00 UTC, which becomes an offset of
			// zero.
			m.Date = date ?? new DateTime(2024, 5, 6, 9, 0, 0, DateTimeKind.Utc);
			return m;
		}
	}
}
