using System;
using AppKit;

namespace MacMBoxExport
{
	static class MainClass
	{
		static void Main(string[] args)
		{
			// The program's folder holds Main.storyboard and the .dat templates, as the app bundle's
			// resources folder does on a Mac; the code reads them by relative path.
			Environment.CurrentDirectory = AppContext.BaseDirectory;
			NSApplication.Init();
			NSApplication.Main(args);
		}
	}
}
