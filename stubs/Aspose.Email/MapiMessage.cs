// Stand-in for the MAPI message of the mail API (Aspose.Email.Mapi.MapiMessage): a MAPI view
// (subject, bodies, sender, display lists, delivery time, attachments) over a MimeKit message,
// saved as an Outlook .msg through MsgKit.
using System;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email.Mapi
{
	public enum BodyContentType
	{
		PlainText,
		Html
	}

	public class MapiConversionOptions
	{
		public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
	}

	public partial class MapiMessage : IMapiMessageItem
	{
		internal MimeMessage Mime { get; }

		internal MapiMessage(MimeMessage m)
		{
			Mime = m;
		}

		public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options) => new MapiMessage(message.Mime);

		public string Subject => Mime.Subject ?? "";
		public DateTime DeliveryTime => MimeBody.LocalDate(Mime);
		public string SenderEmailAddress => (Mime.From.Mailboxes.FirstOrDefault() ?? Mime.Sender)?.Address ?? "";
		public string DisplayTo => Display(Mime.To);
		public string DisplayCc => Display(Mime.Cc);

		// An HTML-only message has its text as Body; a text-only one its text turned into HTML as BodyHtml.
		public string Body
		{
			get
			{
				MimeBody.Split(Mime, out TextPart text, out TextPart html);
				return text?.Text ?? (html != null ? MimeBody.HtmlText(html.Text) : "");
			}
		}

		public string BodyHtml => MimeBody.Html(Mime);

		public BodyContentType BodyType
		{
			get
			{
				MimeBody.Split(Mime, out _, out TextPart html);
				return html != null ? BodyContentType.Html : BodyContentType.PlainText;
			}
		}

		public MapiAttachmentCollection Attachments
		{
			get
			{
				MapiAttachmentCollection list = new MapiAttachmentCollection();
				list.AddRange(MimeBody.Split(Mime, out _, out _).Select(e => new MapiAttachment(e)));
				return list;
			}
		}

		public void Save(Stream stream)
		{
			MsgFile.Write(Mime, stream);
		}

		static string Display(InternetAddressList list) => string.Join("; ", list.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name) ? m.Address : m.Name));
	}
}
