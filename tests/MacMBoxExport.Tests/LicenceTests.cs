/*
 * Checks three parts of the app's chrome by driving it with command lists: the licence sheet, the
 * About sheet, and the Help, Buy and Support buttons. Each test runs the app against its own temp
 * home and asserts on the text output that AppDriver.Run returns, plus on files under that home.
 */
using Xunit;

namespace MacMBoxExport.Tests
{
	// The licence sheet, the About sheet, and the links handed to the desktop (Help, Buy, Support;
	// Show Report is in FilterTests). No key is accepted here and no config file may appear: the edition stays demo.
	public class LicenceTests
	{
		/// <summary>
		/// xUnit builds a new class instance for each test, so each test gets its own fresh home
		/// folder.
		/// </summary>
		readonly string home = AppDriver.NewTempFolder("licence");

		[Fact]
		public void ActivateLicence_EmptyKeyAlerts_KeyIsRefused_StaysDemo()
		{
			// Activate is clicked twice, once with the field empty and once after typing a key, so
			// one run covers both alerts; Cancel then closes the sheet before the final show.
			string output = AppDriver.Run(home, "click ActLic", "show", "click ActivateButton", "type LicKeyField ABCD-1234-EFGH",
				"click ActivateButton", "click CancelButton", "show");
			Assert.Contains("SHEET: ActivateLicDlg shown", output);
			Assert.Contains("LicKeyField: field \"\" enabled", output);
			Assert.Contains("ActivateButton: button \"Activate\" enabled", output);
			Assert.Contains("CancelButton: button \"Cancel\" enabled", output);
			// The newline between the echoed command and the alert pins the Details Missing alert
			// to the first click, made before any key was typed.
			Assert.Contains("> click ActivateButton\nALERT: Details Missing | You have not entered the licence key.", output);
			Assert.Contains("ALERT: Activation failed | The licence key was not accepted", output);
			Assert.Contains("SHEET: ActivateLicDlg closed", output);
			string last = AppDriver.LastShow(output);
			// The block from the final show starts with the window title, which must still be the
			// demo product name after the refused key.
			Assert.StartsWith(" \"" + Constants.PRODUCTNAMEDEMO + "\"", last);
			Assert.Contains("ActLic: button \"Activate licence\" enabled", last);
			// The check looks under the test's home, so a config written anywhere else would not
			// be seen here.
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
			string output = AppDriver.Run(home, new[] { "click HelpButton", "click BuyButton", "click SupportButton" }, AppDriver.FakeOpener(home));
			// The fake opener records what the app hands to the desktop; the three addresses must
			// come back in click order.
			Assert.Equal(new[] { Constants.HELPURL, Constants.BUYURL, Constants.SUPPORTURL }, AppDriver.Opened(home, 3));
			Assert.DoesNotContain("EXCEPTION", output);
		}
	}
}
