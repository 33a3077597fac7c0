namespace ExchangeMailbox
{
	// The values are the iSavingType numbers ReadFolderStructure tests (and the literals
	// ViewController compares iExportType with).
	public enum EXPORTTYPE
	{
		PST = 0,
		EML = 1,
		EMLX = 2,
		MSG = 3,
		MBOX = 4,
		HTML = 5,
		MHT = 6,
		CSV = 7,
		VCARD = 8,
		ICS = 9,
		GMAIL = 10,
		OUTLOOK = 11,
		YAHOO = 12,
		PDF = 13,
		THUNDERBIRD = 14,
		OFFICE365 = 15,
		IMAP = 16,
		DOC = 17,
		TXT = 18,
		OLM = 19,
		AOL = 20,
		GODADDY = 21
	}
}
