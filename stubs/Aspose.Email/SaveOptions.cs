// Stand-in for the save options of the mail API (Aspose.Email.SaveOptions, MsgSaveOptions,
// MailMessageSaveType): they name the format MailMessage.Save writes.
namespace Aspose.Email
{
	public sealed class MailMessageSaveType
	{
		internal readonly string Kind;

		MailMessageSaveType(string kind)
		{
			Kind = kind;
		}

		public static MailMessageSaveType EmlxFormat { get; } = new MailMessageSaveType("emlx");
		public static MailMessageSaveType OutlookMessageFormatUnicode { get; } = new MailMessageSaveType("msg");
		internal static readonly MailMessageSaveType Eml = new MailMessageSaveType("eml"), Html = new MailMessageSaveType("html"), Mhtml = new MailMessageSaveType("mhtml");
	}

	public class SaveOptions
	{
		internal MailMessageSaveType Type { get; }

		internal SaveOptions(MailMessageSaveType type)
		{
			Type = type;
		}

		public static SaveOptions DefaultEml => new SaveOptions(MailMessageSaveType.Eml);
		public static SaveOptions DefaultMsg => new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);
		public static SaveOptions DefaultHtml => new SaveOptions(MailMessageSaveType.Html);
		public static SaveOptions DefaultMhtml => new SaveOptions(MailMessageSaveType.Mhtml);
		public static SaveOptions CreateSaveOptions(MailMessageSaveType type) => new SaveOptions(type);
	}

	// MSG keeps the message's own dates in any case.
	public class MsgSaveOptions : SaveOptions
	{
		public MsgSaveOptions(MailMessageSaveType type) : base(type)
		{
		}

		public bool PreserveOriginalDates { get; set; }
	}
}
