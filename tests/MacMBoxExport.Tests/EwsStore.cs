namespace MacMBoxExport.Tests
{
	// A mailbox folder for the EWS stand-in (MACMBOX_EWS_STORE): accounts.txt with one
	// "address password" a line; a mailbox is <Folder>/<address>/, a folder per mailbox folder, an .eml per message.
	public sealed class EwsStore : IDisposable
	{
		public string Folder { get; } = Path.Combine(Path.GetTempPath(), "ews-" + Guid.NewGuid().ToString("N"));

		public EwsStore(params (string Address, string Password)[] accounts)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllLines(Path.Combine(Folder, "accounts.txt"), accounts.Select(a => a.Address + " " + a.Password));
		}

		// The setting a program run needs to use this store.
		public Dictionary<string, string> Environment => new Dictionary<string, string> { ["MACMBOX_EWS_STORE"] = Folder };

		// Every message of a mailbox: its folder path (relative to the mailbox, '/'-separated) and its file.
		public List<(string Folder, string File)> Messages(string address)
		{
			string root = Path.Combine(Folder, address);
			if (!Directory.Exists(root))
				return new List<(string, string)>();
			return Directory.GetFiles(root, "*.eml", SearchOption.AllDirectories).Order()
				.Select(f => (Path.GetRelativePath(root, Path.GetDirectoryName(f)), f)).ToList();
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}
}
