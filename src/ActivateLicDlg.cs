using System;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
	/// <summary>
	/// The licence sheet (segue LicModalSegue): sends the key to the licence server and, when it
	/// is accepted, writes the Pro edition into the config file and tells the window.
	/// </summary>
	[Register("ActivateLicDlg")]
	public class ActivateLicDlg : NSViewController
	{
		[Outlet]
		NSTextField LicKeyField { get; set; }
		[Outlet]
		NSButton ActivateButton { get; set; }
		[Outlet]
		NSButton CancelButton { get; set; }

		public ViewController Presentor { get; set; }

		public event EventHandler HideActButton;

		public ActivateLicDlg(IntPtr handle) : base(handle)
		{
		}

		[Action("ActivateButtonClick:")]
		void ActivateButtonClick(NSObject sender)
		{
			try
			{
				string strKey = LicKeyField.StringValue.Trim();
				if (strKey.Length == 0)
				{
					Presentor.ShowAlert("Details Missing", "You have not entered the licence key.");
					return;
				}
				string strMessage;
				if (!LicenseServer.ActivationClient.Activate(Constants.PRODUCTNAMEDIR, strKey, out strMessage))
				{
					Presentor.ShowAlert("Activation failed", strMessage);
					return;
				}
				Presentor.CreateConfigFile(Constants.CONFIGFILE);
				Presentor.AddEntryInToConfigFile("PType:3");
				HideActButton?.Invoke(this, EventArgs.Empty);
				PresentingViewController.DismissViewController(this);
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in ALD.ActivateButtonClick");
			}
		}

		[Action("CancelButtonClick:")]
		void CancelButtonClick(NSObject sender)
		{
			PresentingViewController.DismissViewController(this);
		}
	}
}
