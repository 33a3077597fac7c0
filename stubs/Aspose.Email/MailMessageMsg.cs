// Stand-in for the Outlook .msg conversion of the mail API: a MIME message is written as MSG with
// MsgKit (subject, sender, To/Cc/Bcc, text and HTML bodies, attachments, dates, the MIME headers as
// transport headers) and read back from MSG with MsgReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MsgEmail = MsgKit.Email;
using MsgStorage = MsgReader.Outlook.Storage;
using MsgRecipientType = MsgReader.Outlook.RecipientType;

namespace Aspose.Email
{
	static class MsgFile
	{
		internal static void Write(MimeMessage m, Stream output)
		{
			MailboxAddress from = m.From.Mailboxes.FirstOrDefault();
			using (MsgEmail msg = new MsgEmail(new MsgKit.Sender(from?.Address ?? "", from?.Name ?? ""), m.Subject ?? ""))
			{
				foreach (MailboxAddress a in m.To.Mailboxes)
				{
					msg.Recipients.AddTo(a.Address, a.Name ?? "");
				}
				foreach (MailboxAddress a in m.Cc.Mailboxes)
				{
					msg.Recipients.AddCc(a.Address, a.Name ?? "");
				}
				foreach (MailboxAddress a in m.Bcc.Mailboxes)
				{
					msg.Recipients.AddBcc(a.Address, a.Name ?? "");
				}
				List<MimeEntity> parts = MimeBody.Split(m, out TextPart text, out TextPart html);
				HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (MimeEntity e in parts)
				{
					// MsgKit keeps only the last path segment of a name and refuses a name twice.
					string name = MimeBody.Name(e).Replace('/', '_').Replace('\\', '_');
					if (e is MessagePart && !name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
					{
						name += ".eml";
					}
					string unique = name;
					for (int n = 2; !used.Add(unique); n++)
					{
						unique = Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name);
					}
					msg.Attachments.Add(new MemoryStream(MimeBody.Data(e)), unique, -1, e.ContentId != null && !e.IsAttachment, e.ContentId);
				}
				msg.BodyText = text?.Text;
				msg.BodyHtml = html?.Text;
				if (m.Date != DateTimeOffset.MinValue)
				{
					msg.SentOn = msg.ReceivedOn = m.Date.UtcDateTime;
				}
				msg.InternetMessageId = m.MessageId;
				MemoryStream headers = new MemoryStream();
				m.Headers.WriteTo(headers);
				msg.TransportMessageHeadersText = Encoding.UTF8.GetString(headers.ToArray());
				msg.Save(output);
			}
		}

		// The headers come back from the transport headers when the file has them, else from the
		// MSG's own fields; the bodies and attachments from the MSG.
		internal static MimeMessage Read(Stream input)
		{
			using (MsgStorage.Message msg = new MsgStorage.Message(input))
			{
				MimeMessage m = new MimeMessage();
				m.Headers.Clear();
				if (!string.IsNullOrWhiteSpace(msg.TransportMessageHeaders))
				{
					HeaderList list = HeaderList.Load(new MemoryStream(Encoding.UTF8.GetBytes(msg.TransportMessageHeaders + "\r\n")));
					foreach (Header h in list.Where(h => !h.Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && h.Id != HeaderId.MimeVersion))
					{
						m.Headers.Add(h);
					}
				}
				else
				{
					m.Subject = msg.Subject ?? "";
					if (msg.Sender != null && !string.IsNullOrEmpty(msg.Sender.Email))
					{
						m.From.Add(new MailboxAddress(msg.Sender.DisplayName ?? "", msg.Sender.Email));
					}
					foreach (MsgStorage.Recipient r in msg.Recipients.Where(r => !string.IsNullOrEmpty(r.Email)))
					{
						InternetAddressList list = r.Type == MsgRecipientType.Cc ? m.Cc : r.Type == MsgRecipientType.Bcc ? m.Bcc : m.To;
						list.Add(new MailboxAddress(r.DisplayName ?? "", r.Email));
					}
					DateTimeOffset? date = msg.SentOn ?? msg.ReceivedOn;
					if (date != null)
					{
						m.Date = date.Value;
					}
				}
				BodyBuilder body = new BodyBuilder { TextBody = string.IsNullOrEmpty(msg.BodyText) ? null : msg.BodyText, HtmlBody = string.IsNullOrEmpty(msg.BodyHtml) ? null : msg.BodyHtml };
				foreach (MsgStorage.Attachment a in msg.Attachments.OfType<MsgStorage.Attachment>())
				{
					ContentType type = ContentType.Parse(string.IsNullOrEmpty(a.MimeType) ? MimeTypes.GetMimeType(a.FileName ?? "") : a.MimeType);
					bool inline = a.IsInline && !string.IsNullOrEmpty(a.ContentId);
					MimeEntity e = inline ? body.LinkedResources.Add(a.FileName, a.Data, type) : body.Attachments.Add(a.FileName, a.Data, type);
					if (!string.IsNullOrEmpty(a.ContentId))
					{
						e.ContentId = a.ContentId;
					}
				}
				m.Body = body.ToMessageBody();
				return m;
			}
		}
	}
}
