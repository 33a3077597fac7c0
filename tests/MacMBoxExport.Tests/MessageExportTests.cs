using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MsgReader.Outlook;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Export on Tab31 of a ticked folder of a three-message mbox (plain, HTML, with an attachment) to
	// the one-file-a-message types; each file is opened with a reader of its format.
	public class MessageExportTests
	{
		const string DateTimeFromSubject = "Date Time_From_Subject";
		static readonly MimeMessage[] Mails = TestMail.Three();
		// The plain message's body has three lines, which each text type keeps as lines.
		static readonly string[] Lines = { "Hello Bob,", "the numbers are attached.", "Regards" };

		static MessageExportTests()
		{
			((TextPart)Mails[0].Body).Text = string.Join("\n", Lines);
		}

		[Theory]
		[InlineData("EML", null)]
		[InlineData("EMLX", DateTimeFromSubject)]
		[InlineData("MHT", null)]
		public void MimeTypesKeepTheMessageAndItsAttachment(string type, string convention)
		{
			string[] files = Export(type, convention);
			for (int i = 0; i < Mails.Length; i++)
			{
				byte[] data = File.ReadAllBytes(files[i]);
				int start = 0, length = data.Length;
				if (type == "EMLX")
				{
					start = Array.IndexOf(data, (byte)'\n') + 1;
					length = int.Parse(Encoding.ASCII.GetString(data, 0, start - 1));
				}
				MimeMessage m = MimeMessage.Load(new MemoryStream(data, start, length));
				Assert.Equal(Mails[i].Subject, m.Subject);
				Assert.Equal(Mails[i].From.ToString(), m.From.ToString());
				Assert.Equal(Mails[i].Date, m.Date);
				Assert.Contains(Body(i), (m.TextBody ?? m.HtmlBody).ReplaceLineEndings("\n"));
				Assert.Equal(i == 2 ? "note.txt" : null, m.Attachments.OfType<MimePart>().SingleOrDefault()?.FileName);
				if (i == 2)
				{
					Assert.Equal("attached text", ((TextPart)m.Attachments.Single()).Text);
				}
			}
		}

		[Fact]
		public void MsgKeepsTheMessageAndItsAttachment()
		{
			string[] files = Export("MSG");
			for (int i = 0; i < Mails.Length; i++)
			{
				using (var m = new Storage.Message(files[i]))
				{
					Assert.Equal(Mails[i].Subject, m.Subject);
					Assert.Equal(Mails[i].From.Mailboxes.First().Address, m.Sender.Email);
					Assert.Equal(Mails[i].Date.UtcDateTime, m.SentOn.Value.UtcDateTime);
					Assert.Contains(Body(i), (m.BodyText + m.BodyHtml).ReplaceLineEndings("\n"));
					var attachments = m.Attachments.OfType<Storage.Attachment>().ToList();
					Assert.Equal(i == 2 ? 1 : 0, attachments.Count);
					if (i == 2)
					{
						Assert.Equal("note.txt", attachments[0].FileName);
						Assert.Equal("attached text", Encoding.UTF8.GetString(attachments[0].Data));
					}
				}
			}
		}

		// HTML, DOC (RTF) and TXT: a header block (date, sender, subject, attachment names) over the
		// body; the attachments go to the folder's Attachments sub-folder.
		[Theory]
		[InlineData("HTML", null, "<html>")]
		[InlineData("DOC", DateTimeFromSubject, @"{\rtf1")]
		[InlineData("TXT", null, "Date : ")]
		public void TextTypesHoldTheHeadersAndBody(string type, string convention, string start)
		{
			string[] files = Export(type, convention);
			for (int i = 0; i < Mails.Length; i++)
			{
				string text = File.ReadAllText(files[i]);
				Assert.StartsWith(start, text);
				Assert.Contains("Subject : " + Mails[i].Subject, text);
				Assert.Contains("From : " + Mails[i].From.Mailboxes.First().Address, text);
				Assert.Contains("Date : " + Mails[i].Date.LocalDateTime, text);
				// Each line of the plain body on a line of its own (HTML tags and RTF's \par aside).
				string[] lines = text.ReplaceLineEndings("\n").Split('\n').Select(l => Regex.Replace(l, @"<[^>]*>|\\par$", "")).ToArray();
				if (i == 0)
				{
					Assert.All(Lines, l => Assert.Contains(l, lines));
				}
				else
				{
					Assert.Contains(Body(i), text);
				}
				Assert.Equal(i == 2, text.Contains("Attachment : note.txt"));
			}
			Assert.Equal("attached text", File.ReadAllText(Path.Combine(Path.GetDirectoryName(files[0]), "Attachments", "note.txt")));
		}

		// The demo edition's PDF: the text of the message, its attachment embedded, the watermark.
		[Fact]
		public void PdfHoldsTheMessageTheAttachmentAndTheWatermark()
		{
			string[] files = Export("PDF", DateTimeFromSubject);
			for (int i = 0; i < Mails.Length; i++)
			{
				using (PdfDocument pdf = PdfReader.Open(files[i], PdfDocumentOpenMode.Import))
				{
					string text = PageText(pdf.Pages[0]);
					Assert.Contains("Subject : " + Mails[i].Subject, text);
					Assert.Contains("From : " + Mails[i].From.Mailboxes.First().Address, text);
					Assert.Contains("Date : " + Mails[i].Date.LocalDateTime, text);
					// Each line of the plain body drawn as a string of its own.
					Assert.All(i == 0 ? Lines.Select(l => "(" + l + ")") : new[] { Body(i) }, l => Assert.Contains(l, text));
					Assert.Contains("www.talsatix.com", text);
					PdfArray names = pdf.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles")?.Elements.GetArray("/Names");
					Assert.Equal(i == 2 ? 2 : 0, names?.Elements.Count ?? 0);
					if (i == 2)
					{
						Assert.Equal("note.txt", names.Elements.GetString(0));
						var file = names.Elements.GetDictionary(1).Elements.GetDictionary("/EF").Elements.GetDictionary("/F");
						Assert.Equal("attached text", Encoding.UTF8.GetString(file.Stream.UnfilteredValue));
					}
				}
			}
		}

		// Runs the export and returns the files written under <dest>/<dated folder>/three.mbox/Root/three.mbox,
		// checked to be one a message, named by the convention (null: the default, Subject_Date), in the
		// order of Mails.
		static string[] Export(string type, string convention = null)
		{
			string home = AppDriver.NewTempFolder("msgexport");
			string mbox = TestMail.WriteMbox(Path.Combine(home, "in", "three.mbox"), Mails);
			string dest = Directory.CreateDirectory(Path.Combine(home, "out")).FullName;
			string[] naming = convention == null ? new string[0] : new[] { "pick PopupNameCon " + convention };
			string output = AppDriver.Run(home, AppDriver.Scan(new[] { mbox }, 3).Concat(AppDriver.ExportTo(type, dest, naming)));
			Assert.Contains("ALERT: Conversion completed successfully", output);
			Assert.Contains("Tab4Table[0]: \"three.mbox\" | \"3\"", output);
			string folder = Path.Combine(Assert.Single(Directory.GetDirectories(dest)), "three.mbox", "Root", "three.mbox");
			string ext = "." + (type == "MHT" ? "mht" : type.ToLowerInvariant());
			string[] names = Mails.Select(m => Name(m, convention) + ext).ToArray();
			Assert.Equal(names.OrderBy(n => n), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
			return names.Select(n => Path.Combine(folder, n)).ToArray();
		}

		static string Name(MimeMessage m, string convention)
		{
			DateTime d = m.Date.LocalDateTime;
			return convention == null ? m.Subject + "_" + d.ToString("dd-MM-yyyy") : d.ToString("yyyy-MM-dd HH_mm_ss") + "_" + m.From + "_" + m.Subject;
		}

		static string Body(int i)
		{
			return Mails[i].TextBody?.Trim() ?? "Html body of";
		}

		// The page's content streams as Latin-1 text (the stand-ins write Latin text as WinAnsi strings).
		static string PageText(PdfPage page)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < page.Contents.Elements.Count; i++)
			{
				sb.Append(Encoding.Latin1.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
			}
			return sb.ToString();
		}
	}
}
