// Stand-in for the mbox storage API (Aspose.Email.Storage.Mbox): reads and writes mboxrd files.
// The reader splits the file at its "From " lines, takes one '>' off each ">...From " line and hands
// each message to MimeKit; its constructor throws on a file that does not begin with a "From " line.
// The writer writes a "From sender date" line, then the message with each ">...From " line given one
// more '>', then a blank line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
	public class MboxrdStorageReader : IDisposable
	{
		readonly Stream stream;
		byte[] pending;

		public MboxrdStorageReader(string path, bool leaveOpen)
		{
			stream = new BufferedStream(File.OpenRead(path));
			pending = ReadLine();
			if (pending == null || !Mboxrd.IsFromLine(pending, 0))
			{
				stream.Dispose();
				throw new FormatException("'" + path + "' is not an mbox file: it does not begin with a From line.");
			}
		}

		byte[] ReadLine()
		{
			MemoryStream line = new MemoryStream();
			int b;
			while ((b = stream.ReadByte()) != -1)
			{
				line.WriteByte((byte)b);
				if (b == '\n')
				{
					break;
				}
			}
			return line.Length == 0 ? null : line.ToArray();
		}

		public MailMessage ReadNextMessage()
		{
			if (pending == null)
			{
				return null;
			}
			MemoryStream message = new MemoryStream();
			byte[] line, last = null;
			while ((line = ReadLine()) != null && !Mboxrd.IsFromLine(line, 0))
			{
				if (last != null)
				{
					message.Write(last);
				}
				int gt = Mboxrd.Quotes(line, 0);
				last = gt > 0 && Mboxrd.IsFromLine(line, gt) ? line[1..] : line;
			}
			pending = line;
			// The blank line that ends each entry belongs to the mbox, not to the message.
			if (last != null && !(last.Length == 1 || (last.Length == 2 && last[0] == '\r')))
			{
				message.Write(last);
			}
			message.Position = 0;
			return new MailMessage(MimeMessage.Load(message));
		}

		public void Dispose()
		{
			stream.Dispose();
		}
	}

	public class MboxrdStorageWriter : IDisposable
	{
		readonly Stream stream;

		public MboxrdStorageWriter(string path, bool leaveOpen) : this(new FileStream(path, FileMode.Create, FileAccess.Write), leaveOpen)
		{
		}

		public MboxrdStorageWriter(FileStream stream, bool leaveOpen)
		{
			this.stream = stream;
		}

		public void WriteMessage(MailMessage message)
		{
			MimeMessage mime = message.Mime;
			MailboxAddress sender = mime.Sender ?? mime.From.Mailboxes.FirstOrDefault();
			DateTime date = (mime.Date == DateTimeOffset.MinValue ? DateTimeOffset.Now : mime.Date).UtcDateTime;
			string from = "From " + (string.IsNullOrEmpty(sender?.Address) ? "MAILER-DAEMON" : sender.Address) + " "
				+ date.ToString("ddd MMM ", CultureInfo.InvariantCulture) + date.Day.ToString().PadLeft(2) + date.ToString(" HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n";
			stream.Write(System.Text.Encoding.ASCII.GetBytes(from));
			byte[] data = MimeBody.UnixBytes(mime);
			int start = 0;
			while (start < data.Length)
			{
				int end = Array.IndexOf(data, (byte)'\n', start);
				end = end == -1 ? data.Length : end + 1;
				if (Mboxrd.IsFromLine(data, start + Mboxrd.Quotes(data, start)))
				{
					stream.WriteByte((byte)'>');
				}
				stream.Write(data, start, end - start);
				start = end;
			}
			stream.Write(System.Text.Encoding.ASCII.GetBytes(data.Length > 0 && data[^1] == '\n' ? "\n" : "\n\n"));
		}

		// The callers may close the FileStream they handed over before disposing the writer.
		public void Dispose()
		{
			if (stream.CanWrite)
			{
				stream.Flush();
			}
			stream.Dispose();
		}
	}

	static class Mboxrd
	{
		// True when the bytes at index begin with "From ".
		internal static bool IsFromLine(byte[] data, int index)
		{
			return data.Length - index >= 5 && data[index] == 'F' && data[index + 1] == 'r' && data[index + 2] == 'o' && data[index + 3] == 'm' && data[index + 4] == ' ';
		}

		// The number of '>' that quote the line starting at index.
		internal static int Quotes(byte[] data, int index)
		{
			int gt = 0;
			while (index + gt < data.Length && data[index + gt] == '>')
			{
				gt++;
			}
			return gt;
		}
	}
}
