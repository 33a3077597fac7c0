using Xunit;

namespace MacMBoxExport.Tests
{
	// The licence sheet, the About sheet, and the links handed to the desktop (Help, Buy, Support;
	// Show Report is in FilterTests). No key is accepted here and no config file may appear: the edition stays demo.
	public class LicenceTests
	{
		readonly string home = AppDriver.NewTempFolder("licence");

		// Runs the program with a fake desktop opener (`xdg-open`, which .NET's UseShellExecute
		// runs on Linux) first on PATH; returns the output and what was handed to the opener.
		(string Output, string[] Opened) RunWithOpener(int expected, params string[] commands)
		{
			string bin = Directory.CreateDirectory(Path.Combine(home, "bin")).FullName;
			string opened = Path.Combine(home, "opened.txt");
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
			File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0x1ED);
			string output = AppDriver.Run(home, commands, new Dictionary<string, string> { ["PATH"] = bin + ":" + Environment.GetEnvironmentVariable("PATH") });
			// The opener runs on its own; give it a moment to write.
			for (int i = 0; i < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < expected); i++)
			{
				Thread.Sleep(100);
			}
			return (output, File.Exists(opened) ? File.ReadAllLines(opened) : new string[0]);
		}

		[Fact]
		public void ActivateLicence_EmptyKeyAlerts_KeyIsRefused_StaysDemo()
		{
			string output = AppDriver.Run(home, "click ActLic", "show", "click ActivateButton", "type LicKeyField ABCD-1234-EFGH",
				"click ActivateButton", "click CancelButton", "show");
			Assert.Contains("SHEET: ActivateLicDlg shown", output);
			Assert.Contains("LicKeyField: field \"\" enabled", output);
			Assert.Contains("ActivateButton: button \"Activate\" enabled", output);
			Assert.Contains("CancelButton: button \"Cancel\" enabled", output);
			Assert.Contains("> click ActivateButton\nALERT: Details Missing | You have not entered the licence key.", output);
			Assert.Contains("ALERT: Activation failed | The licence key was not accepted", output);
			Assert.Contains("SHEET: ActivateLicDlg closed", output);
			string last = output.Split("show: window").Last();
			Assert.StartsWith(" \"" + Constants.PRODUCTNAMEDEMO + "\"", last);
			Assert.Contains("ActLic: button \"Activate licence\" enabled", last);
			Assert.False(Directory.Exists(Path.Combine(home, ".config", Constants.PRODUCTNAMEDIR)), "a refused key wrote a config");
		}

		[Fact]
		public void About_ShowsProductNameAndCloses()
		{
			string output = AppDriver.Run(home, "click AboutButton", "show", "click AboutCloseButton", "show");
			Assert.Contains("show: sheet AboutUsDlg", output);
			Assert.Contains("AboutProductName: field \"" + Constants.PRODUCTNAMEDEMO + "\"", output);
			Assert.Contains("SHEET: AboutUsDlg closed", output);
			Assert.Contains("show: window \"" + Constants.PRODUCTNAMEDEMO + "\"", output);
		}

		[Fact]
		public void HelpBuySupport_HandTheirAddressToTheDesktop()
		{
			var run = RunWithOpener(3, "click HelpButton", "click BuyButton", "click SupportButton");
			Assert.Equal(new[] { Constants.HELPURL, Constants.BUYURL, Constants.SUPPORTURL }, run.Opened);
			Assert.DoesNotContain("EXCEPTION", run.Output);
		}
	}
}
