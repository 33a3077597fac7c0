// Stand-in for the MAPI appointment (Aspose.Email.Mapi.MapiCalendar): filled from the first VEVENT of
// an iCalendar text by a small parser of its own; Save writes it as an .ics VCALENDAR (METHOD:REQUEST,
// with the PRODID line that the program's calendar merging strips). A member that the event has no
// value for is empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Calendar;

namespace Aspose.Email.Mapi
{
	public class MapiCalendar : IMapiMessageItem
	{
		string uid = Guid.NewGuid().ToString();
		string trigger = "-PT15M";
		string body = "", organizer = "";
		readonly List<string> attendees = new List<string>();

		public string Subject { get; }
		public string Location { get; } = "";
		public DateTime StartDate { get; }
		public DateTime EndDate { get; }
		public bool IsAllDay { get; }
		public string[] Categories { get; } = new string[0];
		public bool ReminderSet { get; }
		public string ReminderFileParameter { get; } = "";
		public string Billing { get; } = "";
		public string Mileage { get; } = "";

		internal MapiCalendar(string ical, string subject)
		{
			Subject = subject;
			int depth = 0;
			foreach (ContentLine l in ContentLines.Parse(ical))
			{
				string text = ContentLines.Unescape(l.Value).Trim();
				if (l.Name == "BEGIN" || l.Name == "END")
				{
					bool begin = l.Name == "BEGIN";
					if (depth == 0 && begin && text.ToUpperInvariant() == "VEVENT")
					{
						depth = 1;
					}
					else if (depth > 0)
					{
						depth += begin ? 1 : -1;
						ReminderSet |= begin && text.ToUpperInvariant() == "VALARM";
						if (depth == 0)
						{
							break;
						}
					}
					continue;
				}
				if (depth == 2 && l.Name == "TRIGGER")
				{
					trigger = l.Value.Trim();
				}
				if (depth != 1)
				{
					continue;
				}
				string mail = text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? text.Substring(7) : text;
				switch (l.Name)
				{
					case "SUMMARY":
						Subject = text;
						break;
					case "LOCATION":
						Location = text;
						break;
					case "DESCRIPTION":
						body = text;
						break;
					case "UID":
						uid = text;
						break;
					case "DTSTART":
						StartDate = ContentLines.ParseDate(text);
						IsAllDay = l.Params.Contains("VALUE=DATE") && !l.Params.Contains("DATE-TIME") || text.Length == 8;
						break;
					case "DTEND":
						EndDate = ContentLines.ParseDate(text);
						break;
					case "ORGANIZER":
						organizer = mail;
						break;
					case "ATTENDEE":
						attendees.Add(mail);
						break;
					case "CATEGORIES":
						Categories = ContentLines.Split(l.Value, ',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
						break;
					case "X-MICROSOFT-CDO-ALLDAYEVENT":
						IsAllDay |= text.ToUpperInvariant() == "TRUE";
						break;
				}
			}
			if (EndDate < StartDate)
			{
				EndDate = IsAllDay ? StartDate.AddDays(1) : StartDate;
			}
		}

		static string Date(DateTime d, bool allDay)
		{
			if (allDay)
			{
				return ";VALUE=DATE:" + d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			}
			return d.Kind == DateTimeKind.Unspecified ? ":" + d.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) : ":" + d.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
		}

		public void Save(string path, AppointmentSaveFormat format)
		{
			StringBuilder sb = new StringBuilder();
			void Line(string name, string value)
			{
				if (value.Length > 0)
				{
					sb.Append(name).Append(value).Append("\r\n");
				}
			}
			sb.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nMETHOD:REQUEST\r\nPRODID:-//Aspose Ltd//iCalendar Builder (v3.0)//EN\r\nBEGIN:VEVENT\r\n");
			Line("UID:", uid);
			Line("DTSTAMP", Date(DateTime.UtcNow, false));
			Line("DTSTART", Date(StartDate, IsAllDay));
			Line("DTEND", Date(EndDate, IsAllDay));
			Line("SUMMARY:", ContentLines.Escape(Subject));
			Line("LOCATION:", ContentLines.Escape(Location));
			Line("DESCRIPTION:", ContentLines.Escape(body));
			Line("ORGANIZER:", organizer.Length > 0 ? "mailto:" + organizer : "");
			foreach (string a in attendees)
			{
				Line("ATTENDEE;RSVP=TRUE:mailto:", a);
			}
			Line("CATEGORIES:", string.Join(",", Categories.Select(ContentLines.Escape)));
			if (ReminderSet)
			{
				sb.Append("BEGIN:VALARM\r\nACTION:DISPLAY\r\nTRIGGER:" + trigger + "\r\nDESCRIPTION:Reminder\r\nEND:VALARM\r\n");
			}
			sb.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");
			File.WriteAllText(path, sb.ToString());
		}
	}
}
