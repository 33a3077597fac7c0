// Stand-in for Xamarin.Mac's windows and modal UI. NSAlert prints itself as one line and, with two
// buttons or more, reads the title of the pressed button from the next input line; NSOpenPanel reads
// the chosen paths one a line up to an empty line (an empty first line is Cancel). Called off the
// main thread, both run on the main thread and the caller waits, as AppKit requires.
using System;
using System.Collections.Generic;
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

	public class NSWindow : NSResponder
	{
		readonly NSButton closeButton = new NSButton { Title = "Close" };

		public string Title { get; set; } = "";

		public NSButton StandardWindowButton(NSWindowButton button)
		{
			return closeButton;
		}
	}

	public class NSPanel : NSWindow
	{
	}

	public class NSSavePanel : NSPanel
	{
		public NSUrl Url { get; protected set; }
	}

	public class NSOpenPanel : NSSavePanel
	{
		public static NSOpenPanel OpenPanel
		{
			get { return new NSOpenPanel(); }
		}

		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		public NSUrl[] Urls { get; private set; } = new NSUrl[0];

		public nint RunModal()
		{
			if (!MainLoop.OnMainThread)
			{
				nint r = 0;
				MainLoop.Invoke(() => r = RunModal());
				return r;
			}
			string what = CanChooseFiles && CanChooseDirectories ? "files or folders" : CanChooseDirectories ? "folders" : "files";
			MainLoop.Print("OPENPANEL: choose " + what + (AllowsMultipleSelection ? " (several)" : " (one)"));
			var paths = new List<string>();
			string line;
			while ((line = MainLoop.ReadLine()) != null && line.Trim().Length > 0)
			{
				paths.Add(line.Trim());
			}
			if (paths.Count == 0)
			{
				return 0;
			}
			if (!AllowsMultipleSelection)
			{
				paths.RemoveRange(1, paths.Count - 1);
			}
			Urls = paths.Select(p => new NSUrl(p)).ToArray();
			Url = Urls[0];
			return 1;
		}
	}

	public class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton>();

		public NSAlertStyle AlertStyle { get; set; }
		public NSImage Icon { get; set; }
		public string MessageText { get; set; } = "";
		public string InformativeText { get; set; } = "";

		public NSButton AddButton(string title)
		{
			var b = new NSButton { Title = title };
			buttons.Add(b);
			return b;
		}

		// Returns 1000 + the index of the pressed button (1000 when the input has ended).
		public nint RunModal()
		{
			if (!MainLoop.OnMainThread)
			{
				nint r = 0;
				MainLoop.Invoke(() => r = RunModal());
				return r;
			}
			List<string> titles = buttons.Count > 0 ? buttons.Select(b => b.Title).ToList() : new List<string> { "OK" };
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
