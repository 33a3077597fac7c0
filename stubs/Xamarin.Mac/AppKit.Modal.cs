// Stand-in for Xamarin.Mac's windows and modal UI. NSAlert prints itself as one line and, with two
// buttons or more, reads the title of the pressed button from the next input line; NSOpenPanel reads
// the chosen paths one a line up to an empty line (an empty first line is Cancel) and leaves out a
// path that is no existing file or folder of an allowed kind (none left is Cancel). Called off the
// main thread, both run on the main thread and the caller waits, as AppKit requires.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
	public enum NSAlertStyle : ulong
	{
		Warning = 0,
		Informational = 1,
		Critical = 2
	}

	public enum NSWindowButton : ulong
	{
		CloseButton = 0
	}

	public class NSWindow : NSObject
	{
		readonly NSButton closeButton = new NSButton { Title = "Close" };

		public string Title { get; set; } = "";

		public NSButton StandardWindowButton(NSWindowButton button)
		{
			return closeButton;
		}
	}

	public class NSOpenPanel : NSObject
	{
		public static NSOpenPanel OpenPanel
		{
			get { return new NSOpenPanel(); }
		}

		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		public NSUrl[] Urls { get; private set; } = new NSUrl[0];

		public NSUrl Url
		{
			get { return Urls.FirstOrDefault(); }
		}

		public nint RunModal()
		{
			return MainLoop.Invoke(Choose);
		}

		nint Choose()
		{
			string what = CanChooseFiles && CanChooseDirectories ? "files or folders" : CanChooseDirectories ? "folders" : "files";
			MainLoop.Print("OPENPANEL: choose " + what + (AllowsMultipleSelection ? " (several)" : " (one)"));
			var paths = new List<string>();
			string line;
			while ((line = MainLoop.ReadLine()) != null && line.Trim().Length > 0)
			{
				paths.Add(line.Trim());
			}
			// As a real panel, only existing files or folders of the kinds allowed can be chosen.
			paths.RemoveAll(p =>
			{
				bool chosen = (CanChooseFiles && File.Exists(p)) || (CanChooseDirectories && Directory.Exists(p));
				if (!chosen)
				{
					MainLoop.Print("OPENPANEL: left out \"" + p + "\", not one of the " + what + " that can be chosen");
				}
				return !chosen;
			});
			if (paths.Count == 0)
			{
				return 0;
			}
			if (!AllowsMultipleSelection)
			{
				paths.RemoveRange(1, paths.Count - 1);
			}
			Urls = paths.Select(p => new NSUrl(p)).ToArray();
			return 1;
		}
	}

	public class NSAlert : NSObject
	{
		readonly List<string> buttons = new List<string>();

		public NSAlertStyle AlertStyle { get; set; }
		public NSImage Icon { get; set; }
		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";

		public void AddButton(string title)
		{
			buttons.Add(title);
		}

		// Returns 1000 + the index of the pressed button (1000 when the input has ended).
		public nint RunModal()
		{
			return MainLoop.Invoke(Ask);
		}

		nint Ask()
		{
			List<string> titles = buttons.Count > 0 ? buttons : new List<string> { "OK" };
			MainLoop.Print("ALERT: " + MainLoop.OneLine(MessageText) + " | " + MainLoop.OneLine(InformativeText) + " [" + string.Join(", ", titles) + "]");
			if (titles.Count < 2)
			{
				return 1000;
			}
			string line;
			while ((line = MainLoop.ReadLine()) != null)
			{
				int i = titles.IndexOf(line.Trim());
				if (i >= 0)
				{
					return 1000 + i;
				}
				MainLoop.Print("ERROR: the alert has no button \"" + line.Trim() + "\"");
			}
			return 1000;
		}
	}
}
