using System;

namespace MacMBoxExport
{
	public static class Constants
	{
		public const string PRODUCTNAMEDIR = "MacMBoxExport";
		public const string STANDARD_PRODUCTNAME = "MacMBoxExport Standard";
		public const string PRO_PRODUCTNAME = "MacMBoxExport Pro";
		public const string PRODUCTNAMEDEMO = "MacMBoxExport (Demo)";

		public const string BUYURL = "https://www.talsatix.com/";
		public const string HELPURL = "https://www.talsatix.com/";
		public const string SUPPORTURL = "https://www.talsatix.com/";

		// The config file lines are written with SECURITY_KEY and read with ENC_DEC_KEY, so the
		// two must be the same key.
		public const string SECURITY_KEY = "MacMBoxExport-config-key-1";
		public const string ENC_DEC_KEY = SECURITY_KEY;
		public const string CONFIGFILE = "MacMBoxExport.cfg";

		// The real servers; MACMBOX_GMAIL_HOST, MACMBOX_YAHOO_HOST and MACMBOX_OUTLOOK_HOST point
		// them elsewhere (a test server on this machine).
		public static readonly string GMAIL_HOST = Setting("MACMBOX_GMAIL_HOST", "imap.gmail.com");
		public static readonly string YAHOO_HOST = Setting("MACMBOX_YAHOO_HOST", "imap.mail.yahoo.com");
		public static readonly string OUTLOOK_HOST = Setting("MACMBOX_OUTLOOK_HOST", "outlook.office365.com");
		public const string GMAIL_DOMAIN = "@gmail.com";
		public const string YAHOO_DOMAIN = "@yahoo.com";

		public const string TAB3_TB_HELP_TEXT = "Thunderbird profile not found. Install Thunderbird and start it once so that it creates its profile, then choose Thunderbird again.";

		static string Setting(string name, string value)
		{
			string s = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(s) ? value : s;
		}
	}
}
