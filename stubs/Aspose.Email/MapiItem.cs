// Stand-in for the MAPI item API (Aspose.Email.Mapi): MapiMessage.ToMapiMessageItem gives a MapiContact
// for a message carrying a vCard (text/vcard, text/x-vcard, text/directory), a MapiCalendar for one
// carrying iCalendar (text/calendar), else the message itself. ContentLines reads and writes the
// line syntax that vCard and iCalendar share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MimeKit;

namespace Aspose.Email.Mapi
{
	public interface IMapiMessageItem
	{
	}

	public enum ContactSaveFormat
	{
		VCard
	}

	public partial class MapiMessage
	{
		public IMapiMessageItem ToMapiMessageItem()
		{
			foreach (TextPart part in Mime.BodyParts.OfType<TextPart>())
			{
				ContentType t = part.ContentType;
				if (t.IsMimeType("text", "vcard") || t.IsMimeType("text", "x-vcard") || t.IsMimeType("text", "directory"))
				{
					return new MapiContact(part.Text);
				}
				if (t.IsMimeType("text", "calendar"))
				{
					return new MapiCalendar(part.Text, Mime.Subject ?? "");
				}
			}
			return this;
		}
	}

	// One content line: name (upper case, group prefix dropped), parameters (upper case) and the raw value.
	internal record struct ContentLine(string Name, string Params, string Value);

	internal static class ContentLines
	{
		internal static List<ContentLine> Parse(string text)
		{
			List<ContentLine> list = new List<ContentLine>();
			string[] raw = text.Replace("\r\n", "\n").Replace("\n ", "").Replace("\n\t", "").Split('\n');
			for (int i = 0; i < raw.Length; i++)
			{
				string l = raw[i];
				int colon = -1;
				bool quoted = false;
				for (int j = 0; j < l.Length && colon < 0; j++)
				{
					quoted ^= l[j] == '"';
					colon = !quoted && l[j] == ':' ? j : -1;
				}
				if (colon < 0)
				{
					continue;
				}
				string head = l.Substring(0, colon);
				int semi = head.IndexOf(';');
				string name = (semi < 0 ? head : head.Substring(0, semi)).ToUpperInvariant();
				string prms = semi < 0 ? "" : head.Substring(semi).ToUpperInvariant();
				string value = l.Substring(colon + 1);
				if (prms.Contains("QUOTED-PRINTABLE"))
				{
					while (value.EndsWith("=") && i + 1 < raw.Length)
					{
						value = value[..^1] + raw[++i];
					}
					byte[] input = Encoding.ASCII.GetBytes(value), output = new byte[input.Length];
					value = Encoding.UTF8.GetString(output, 0, new MimeKit.Encodings.QuotedPrintableDecoder().Decode(input, 0, input.Length, output));
				}
				list.Add(new ContentLine(name.Substring(name.IndexOf('.') + 1), prms, value));
			}
			return list;
		}

		// Splits a value at unescaped separators and undoes the escapes (\n, \, \; \\).
		internal static List<string> Split(string v, char sep)
		{
			List<string> parts = new List<string>();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < v.Length; i++)
			{
				if (v[i] == '\\' && i + 1 < v.Length)
				{
					char n = v[++i];
					sb.Append(n == 'n' || n == 'N' ? '\n' : n);
				}
				else if (v[i] == sep)
				{
					parts.Add(sb.ToString());
					sb.Clear();
				}
				else
				{
					sb.Append(v[i]);
				}
			}
			parts.Add(sb.ToString());
			return parts;
		}

		internal static string Unescape(string v) => Split(v, '\0')[0];

		internal static string Part(List<string> parts, int i) => i < parts.Count ? parts[i].Trim() : "";

		internal static string Escape(string v) => v.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");

		// Reads a DATE or DATE-TIME value (basic or extended form); a UTC time comes back as local time.
		internal static DateTime ParseDate(string v)
		{
			v = v.Trim().Replace("-", "").Replace(":", "");
			bool utc = v.EndsWith("Z");
			string[] formats = { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm", "yyyyMMdd" };
			DateTime d = DateTime.ParseExact(v.TrimEnd('Z'), formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
			return utc ? DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime() : d;
		}
	}
}

namespace Aspose.Email.Calendar
{
	public enum AppointmentSaveFormat
	{
		Ics
	}
}
