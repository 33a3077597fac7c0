using System;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
	/// <summary>
	/// The About sheet (segue AbtModalSegue): shows the product name of the running edition.
	/// </summary>
	[Register("AboutUsDlg")]
	public class AboutUsDlg : NSViewController
	{
		[Outlet]
		NSTextField AboutProductName { get; set; }
		[Outlet]
		NSButton AboutCloseButton { get; set; }

		// Set by the window's PrepareForSegue, before ViewDidLoad.
		public ViewController Presentor { get; set; }

		public AboutUsDlg(IntPtr handle) : base(handle)
		{
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			try
			{
				AboutProductName.StringValue = Presentor.ProductName();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in AUD.ViewDidLoad");
			}
		}

		[Action("AboutCloseButtonClick:")]
		void AboutCloseButtonClick(NSObject sender)
		{
			PresentingViewController.DismissViewController(this);
		}
	}
}
