using System.Diagnostics;

namespace MacMBoxExport.Tests
{
	// Runs the built program as a user does: `dotnet MacMBoxExport.dll` (the test project references
	// src, so the program, Main.storyboard and the templates sit in the test's output folder) with
	// its own HOME, the typed commands on standard input, and returns what the window printed.
	public static class AppDriver
	{
		public static string NewTempFolder(string prefix = "mbx")
		{
			string path = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 10));
			Directory.CreateDirectory(path);
			return path;
		}

		// HOME gets a Desktop (the program's default destination and log folder) and a tmp folder
		// (TMPDIR). The standard error and a non-zero exit code are added to the output as
		// "STDERR: ..." and "EXIT: n" lines.
		public static string Run(string home, IEnumerable<string> commands, IDictionary<string, string> environment = null, TimeSpan? timeout = null)
		{
			Directory.CreateDirectory(Path.Combine(home, "Desktop"));
			string tmp = Path.Combine(home, "tmp");
			Directory.CreateDirectory(tmp);
			var psi = new ProcessStartInfo("dotnet")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				WorkingDirectory = home
			};
			psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MacMBoxExport.dll"));
			psi.Environment["HOME"] = home;
			psi.Environment["TMPDIR"] = tmp;
			psi.Environment.Remove("XDG_DESKTOP_DIR");
			psi.Environment.Remove("XDG_CONFIG_HOME");
			foreach (var e in environment ?? new Dictionary<string, string>())
			{
				psi.Environment[e.Key] = e.Value;
			}
			using (var p = Process.Start(psi))
			{
				Task<string> stdout = p.StandardOutput.ReadToEndAsync();
				Task<string> stderr = p.StandardError.ReadToEndAsync();
				foreach (string c in commands)
				{
					p.StandardInput.WriteLine(c);
				}
				p.StandardInput.Close();
				if (!p.WaitForExit(timeout ?? TimeSpan.FromMinutes(10)))
				{
					p.Kill(true);
					p.WaitForExit();
					throw new TimeoutException("The program did not end. Its output:\n" + stdout.Result + stderr.Result);
				}
				p.WaitForExit();
				string output = stdout.Result;
				foreach (string line in stderr.Result.Split('\n', StringSplitOptions.RemoveEmptyEntries))
				{
					output += "STDERR: " + line + "\n";
				}
				return p.ExitCode == 0 ? output : output + "EXIT: " + p.ExitCode + "\n";
			}
		}

		public static string Run(string home, params string[] commands)
		{
			return Run(home, commands, null);
		}

		public const string Scanned = "wait Tab2WaitMessage2 File(s) scanning is completed";

		// Adds the inputs on Tab1 (the files with Add Files, then the folders with Add Folder), goes Next
		// and waits for the end of the scan; then, if rows are given, ticks them on Tab2 and goes Next to Tab3.
		public static List<string> Scan(string[] inputs, params int[] rows)
		{
			var commands = new List<string> { "click Tab1AddFiles" };
			commands.AddRange(inputs.Where(File.Exists));
			commands.Add("");
			string[] folders = inputs.Where(Directory.Exists).ToArray();
			if (folders.Length > 0)
			{
				commands.AddRange(folders.Prepend("click Tab1AddFolder").Append(""));
			}
			commands.AddRange(new[] { "click NextButton", Scanned });
			commands.AddRange(rows.Select(r => "click Tab2OutlineView " + r));
			if (rows.Length > 0)
			{
				commands.Add("click NextButton");
			}
			return commands;
		}

		// On Tab3: picks the export type and its options, browses to dest (unless null), goes Next to
		// Tab31, clicks Export, waits for the end of the export and shows the window.
		public static IEnumerable<string> ExportTo(string type, string dest, params string[] options)
		{
			var browse = dest == null ? new string[0] : new[] { "click Tab3Box2DestBrowseButton", dest, "" };
			return options.Prepend("pick PopupExportType " + type).Concat(browse)
				.Concat(new[] { "click NextButton", "click NextButton", "wait StopButton Show Report", "show" });
		}

		// On Tab3: picks the upload type, fills the account (the password and the host and port when
		// given), ticks Tab3DefaultFolder if asked, goes Next to Tab31 and clicks Export.
		public static List<string> Upload(string type, string user, string password, bool defaultFolders, string host = null, string port = null)
		{
			var commands = new List<string> { "pick PopupExportType " + type, "type Tab3Box4EditEmail " + user };
			if (password != null)
			{
				commands.Add("type Tab3Box4EditPassword " + password);
			}
			if (host != null)
			{
				commands.AddRange(new[] { "type Tab3Box4EditHost " + host, "type Tab3Box4EditPort " + port });
			}
			if (defaultFolders)
			{
				commands.Add("click Tab3DefaultFolder");
			}
			commands.AddRange(new[] { "click NextButton", "click NextButton" });
			return commands;
		}

		// The text after the last `show` of the main window.
		public static string LastShow(string output)
		{
			return output.Split("show: window").Last();
		}

		// Puts a fake desktop opener first on PATH: an `xdg-open` (which .NET's UseShellExecute runs on
		// Linux) that adds each address it is handed to <home>/opened.txt. Returns the settings for Run.
		public static Dictionary<string, string> FakeOpener(string home)
		{
			string bin = Directory.CreateDirectory(Path.Combine(home, "bin")).FullName;
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + Path.Combine(home, "opened.txt") + "'\n");
			File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0x1ED);
			return new Dictionary<string, string> { ["PATH"] = bin + ":" + Environment.GetEnvironmentVariable("PATH") };
		}

		// What the fake opener was handed; it runs on its own, so this waits up to 5 s for the expected count.
		public static string[] Opened(string home, int expected)
		{
			string opened = Path.Combine(home, "opened.txt");
			for (int i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < expected); i++)
			{
				Thread.Sleep(100);
			}
			return File.Exists(opened) ? File.ReadAllLines(opened) : new string[0];
		}
	}
}
