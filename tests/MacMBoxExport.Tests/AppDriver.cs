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
	}
}
