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

		ViewController presentor;
		// The name is shown once both the outlet and the window's controller are known, whichever
		// of ViewDidLoad and the segue's setting of Presentor comes last.
		public ViewController Presentor
		{
			get { return presentor; }
			set { presentor = value; ShowProductName(); }
		}

		public AboutUsDlg(IntPtr handle) : base(handle)
		{
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			ShowProductName();
		}

		void ShowProductName()
		{
			try
			{
				if (AboutProductName != null)
				{
					AboutProductName.StringValue = presentor != null ? presentor.ProductName() : Constants.PRODUCTNAMEDEMO;
				}
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in AUD.ShowProductName");
			}
		}

		[Action("AboutCloseButtonClick:")]
		void AboutCloseButtonClick(NSObject sender)
		{
			PresentingViewController.DismissViewController(this);
		}
	}
}
