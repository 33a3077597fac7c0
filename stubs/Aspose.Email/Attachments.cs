// Stand-in for the attachment types of the mail API (Aspose.Email.Attachment, Mapi.MapiAttachment and
// their collections and properties): each wraps one MimeKit part of the message and saves its content.
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace Aspose.Email
{
	public class Attachment
	{
		readonly MimeEntity part;

		internal Attachment(MimeEntity part)
		{
			this.part = part;
		}

		public string Name => MimeBody.Name(part);
		public System.Net.Mime.ContentType ContentType => new System.Net.Mime.ContentType(part.ContentType.MimeType);

		public void Save(string path)
		{
			File.WriteAllBytes(path, MimeBody.Data(part));
		}
	}
}

namespace Aspose.Email.Mapi
{
	public class MapiAttachment
	{
		readonly MimeEntity part;

		internal MapiAttachment(MimeEntity part)
		{
			this.part = part;
			Properties = new MapiPropertyCollection();
			if (part.ContentId != null)
			{
				Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W] = new MapiProperty(part.ContentId);
			}
		}

		public string LongFileName => MimeBody.Name(part);
		public string DisplayName => MimeBody.Name(part);
		public string FileName => MimeBody.Name(part);
		public string Extension => Path.GetExtension(MimeBody.Name(part)) is string e && e.Length > 0 ? e : null;
		public string MimeTag => part.ContentType.MimeType;
		public MapiPropertyCollection Properties { get; }

		public void Save(string path)
		{
			File.WriteAllBytes(path, MimeBody.Data(part));
		}
	}

	public class MapiAttachmentCollection : List<MapiAttachment>
	{
	}

	public class MapiPropertyCollection : Dictionary<long, MapiProperty>
	{
	}

	public class MapiProperty
	{
		readonly string value;

		internal MapiProperty(string value)
		{
			this.value = value;
		}

		public string GetString() => value;
	}

	// MAPI property tags: id in the high word, type in the low word (001E string, 001F Unicode string).
	public static class MapiPropertyTag
	{
		public const long PR_ATTACH_CONTENT_ID = 0x3712001E;
		public const long PR_ATTACH_CONTENT_ID_W = 0x3712001F;
	}
}
