/*
 * Holds the wizard state that the controller's partial pieces share: the scan and selection lists,
 * the per-source counts, the export options, the account and client fields, and the progress
 * texts. ViewDidLoad wires Tab1 and Tab4 to their data sources and sets the config and log
 * folders. It then reads the edition from the config file to set the titles and the export types,
 * and presets the filter dates. A run is reset by ThreadInitializaion and ends in OnExportComplete
 * or OnExportCompleteInCaseOfError, both of which go through FinishExport to restore the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
	[Register("ViewController")]
	public partial class ViewController : NSViewController
	{
		// Wizard state
		List<string> inputList = new List<string>();
		/// <summary>
		/// Ticked folders as "source index:tree path" strings, rebuilt by GetSelectedItems on every
		/// GetTab3Filters call.
		/// </summary>
		List<string> inputListFin = new List<string>();
		List<int> inputListFinCount = new List<int>();
		/// <summary>
		/// Parallel to inputOSTFilesList: the temp folder for a file found in an added folder, ""
		/// for a file added directly.
		/// </summary>
		List<string> inputListFinRoot = new List<string>();
		/// <summary>
		/// Each entry is "0" or "1" followed by the scanned PST path; UpdateExportStatus drops that
		/// first character with Substring(1).
		/// </summary>
		List<string> inputOSTFilesList = new List<string>();
		/// <summary>
		/// Its Count, not inputOSTFilesList's, decides how many rows the status table shows.
		/// </summary>
		List<string> ExportedStatusList = new List<string>();
		List<string> ExcludeFolderList = new List<string>();
		List<int> TotFolderCountList = new List<int>();
		List<int> TotEmailCountList = new List<int>();
		List<int> TotContactCountList = new List<int>();
		List<int> TotCalendarCountList = new List<int>();
		List<int> TotOtherCountList = new List<int>();
		List<int> TotFilesCountList = new List<int>();
		List<int> TotExportedCountList = new List<int>();
		/// <summary>
		/// Replaced on the main thread by the tree the scan builds, so the outline view never sees
		/// a half-built tree.
		/// </summary>
		Node nodeTree = new Node("Files", null);
		Tab1TableDataSource Tab1DataSourceObj = new Tab1TableDataSource();
		Tab4TableDataSource Tab4DataSourceObj = new Tab4TableDataSource();

		// Options read from the pages when Export is pressed
		int iExportType;
		int SelectedNamingCon;
		bool bSelectedChcekBox1Val;
		bool bDefaultFolder;
		bool singleVCFFlag;
		bool T31C;
		bool T31C5;
		bool T31C7;
		bool T31C8;
		/// <summary>
		/// "2" selects Standard and "3" selects Pro; any other value, including this default, gives
		/// the demo.
		/// </summary>
		string strProductType = "1";
		string strDestFilePath = "";
		string strDestFilePathTab3 = "";
		string strDestFilePathForDisplay = "";
		string CONFIGFILEPATH = "";
		string CONFIGFILENAMEWITHPATH = "";

		// Accounts and servers
		string IMAPEmail = "";
		string IMAPPass = "";
		string IMAPHost = "";
		string IMAPPort = "";
		string strDelimeter = "";
		string strIMAPFolder = "";
		string strIMAPFolderRoot = "";
		string strOffice365URINameTarget = "";
		int iIMAPLoginType;
		int iIMAPFolderCount;
		/// <summary>
		/// volatile, so a read on one thread sees another thread's latest write instead of a cached
		/// value.
		/// </summary>
		volatile int iAsyncThreadRet;
		volatile int IMAPAppendAlertReturnFlag;
		Aspose.Email.Clients.Imap.ImapClient imapClient;
		MailKit.Net.Imap.ImapClient imapClientMK;
		MailKit.IMailFolder folderMK;
		MailKit.IMailFolder folderMKRoot;
		Aspose.Email.Clients.Exchange.WebService.IEWSClient Client;
		Aspose.Email.Clients.Exchange.ExchangeMailboxInfo mailboxInfo;
		Aspose.Email.Clients.Exchange.ExchangeFolderInfo RootFolderEWS;
		Aspose.Email.Clients.OAuthNetworkCredential credentialsTarget;
		Microsoft.Identity.Client.IPublicClientApplication publicClientAppBkpTarget;

		// Export run
		volatile bool StopFlag;
		bool SkipFile;
		int Tab2StopFlag;
		int TBInstallFlag;
		int flag12;
		int iFileCount;
		int iFileCountForDispaly;
		int iCurFoldersCountInOST;
		int ProgressValue;
		int IntermediateProgressValue;
		int IntermediateProgress;
		int FileProgress;
		int iTotMailConverted;
		int iTotContactConverted;
		int iTotCalendarConverted;
		int iTotEmailInSourceFile;
		int iTotContactInSourceFile;
		int iTotCalendarInSourceFile;
		string TBProfilePath = "";
		string strPrevPath = "";
		string emlFilePath = "";
		Aspose.Email.Storage.Pst.FolderInfo folderInfo_WriteBkp;
		NReco.Csv.CsvWriter csvWriter;
		StreamWriter streamWr;

		// Progress page texts, set by the workers and shown by the Tab4...Update methods
		string Tab4FileStatusUpdateStr = "";
		string Tab4FilesCountStatusUpdateStr = "";
		string Tab4FolderStatusUpdateStr = "";
		string Tab4FolderCountStatusUpdateStr = "";
		string Tab4ItemStatusUpdateStr = "";
		string Tab4ItemCountStatusUpdateStr = "";

		// Popup titles in EXPORTTYPE order (index = value).
		static readonly string[] ExportTypeTitles = { "PST", "EML", "EMLX", "MSG", "MBOX", "HTML", "MHT", "CSV", "vCard", "ICS", "Gmail", "Outlook.com", "Yahoo", "PDF", "Thunderbird", "Office 365", "IMAP", "DOC", "TXT", "OLM", "AOL", "GoDaddy" };
		/// <summary>
		/// Index is month minus one; PopupDate uses IndexOfSelectedItem + 1, so the month popups
		/// must list January first, in this order.
		/// </summary>
		static readonly string[] MonthTitles = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		public ViewController(IntPtr handle) : base(handle)
		{
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			try
			{
				Tab1Table.DataSource = Tab1DataSourceObj;
				Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
				Tab4Table.DataSource = Tab4DataSourceObj;
				Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);

				// Joined with "/" rather than Path.Combine, and with DoNotVerify, so the path is
				// built even when the folder does not exist yet.
				CONFIGFILEPATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify) + "/" + Constants.PRODUCTNAMEDIR;
				CONFIGFILENAMEWITHPATH = CONFIGFILEPATH + "/" + Constants.CONFIGFILE;
				// The logs are written here; Log does not create the folder itself. DoNotVerify: on
				// Linux a missing folder gives "" (the file-system root) instead of its path.
				Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify) + "/TalsaTix/" + Constants.PRODUCTNAMEDIR);
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.ViewDidLoad01");
			}
			// Each stage has its own try, so a failure in one (for example a missing outlet) still
			// lets the later stages run.
			try
			{
				// The same edition branch as after an activation (PrepareForSegue).
				strProductType = ReadEntryFromConfigFile(Constants.CONFIGFILE, "PType:");
				// Removing popup items by title is harmless to the export type numbers, because
				// GetSelectedExportType looks the chosen title up in ExportTypeTitles rather than
				// using the popup index.
				if (strProductType == "2")
				{
					ActLic.Enabled = false;
					ActLic.Hidden = true;
					SetWindowTitle(Constants.STANDARD_PRODUCTNAME);
					foreach (string title in new[] { "Gmail", "Outlook.com", "Yahoo", "PDF", "Thunderbird", "Office 365", "IMAP", "DOC", "TXT", "OLM" })
					{
						PopupExportType.RemoveItem(title);
					}
				}
				else if (strProductType == "3")
				{
					ActLic.Enabled = false;
					ActLic.Hidden = true;
					SetWindowTitle(Constants.PRO_PRODUCTNAME);
				}
				else
				{
					// Reached for "1", for an empty result and for any unexpected value read from
					// the config.
					ActLic.Enabled = true;
					ActLic.Hidden = false;
					SetWindowTitle(Constants.PRODUCTNAMEDEMO);
				}
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.ViewDidLoad02");
			}
			try
			{
				// The buttons, the busy cursors and the filter controls start as the storyboard has them.
				PopupExportType.SelectItem(0);
				// Calls the popup's handler directly, with a null sender, as if the user had
				// chosen the first item.
				PopupExportTypeClick(null);
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.ViewDidLoad03");
			}
			try
			{
				// Filter dates: from one month ago to today; the month handlers then trim the days.
				DateTime end = DateTime.Today;
				// AddMonths clamps the day: from March 31 it gives February 28, or 29 in a leap
				// year.
				DateTime start = end.AddMonths(-1);
				SYear.SelectItem(start.Year.ToString());
				SMonth.SelectItem(MonthTitles[start.Month - 1]);
				SDate.SelectItem(start.Day.ToString());
				EYear.SelectItem(end.Year.ToString());
				EMonth.SelectItem(MonthTitles[end.Month - 1]);
				EDate.SelectItem(end.Day.ToString());
				// Runs after all six popups are set, so each month handler sees the new month and
				// year.
				SMonthClick(null);
				EMonthClick(null);
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.ViewDidLoad04");
			}
		}

		public string ProductName()
		{
			// Reads back whatever SetWindowTitle last wrote; the About sheet shows this text.
			return ProdNameLabelText1.StringValue;
		}

		public void SetWindowTitle(string strTitle)
		{
			try
			{
				ProdNameLabelText1.StringValue = strTitle;
				ProdNameLabelText2.StringValue = strTitle;
				// The window can still be null while the view is loading; the two labels are set
				// anyway.
				if (View.Window != null)
				{
					View.Window.Title = strTitle;
				}
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.SetWindowTitle");
			}
		}

		// Its caller shows the cursor first.
		public void Tab2ShowBusyCursor()
		{
			Tab2WaitCursor.StartAnimation(this);
		}

		public void Tab2StopBusyCursor()
		{
			Tab2WaitCursor.StopAnimation(this);
			Tab2WaitCursor.Hidden = true;
		}

		public void GetSelectedExportType()
		{
			// Gives -1 when the title is not in ExportTypeTitles; for example "Office 365" gives
			// 15, EXPORTTYPE.OFFICE365.
			iExportType = Array.IndexOf(ExportTypeTitles, PopupExportType.SelectedItem.Title);
		}

		public string GetExportTypeString(int iType)
		{
			// Out-of-range values come back as digits, so 22 gives "22" and -1 gives "-1".
			if (iType >= 0 && iType < ExportTypeTitles.Length)
			{
				return ExportTypeTitles[iType];
			}
			return iType.ToString();
		}

		/// <summary>
		/// Runs on the export worker: resets the per-run state. The scan's lists (inputOSTFilesList,
		/// inputListFinRoot, TotFolderCountList) and the selection (inputListFin) are kept.
		/// </summary>
		public void ThreadInitializaion()
		{
			try
			{
				ExportedStatusList.Clear();
				TotEmailCountList.Clear();
				TotContactCountList.Clear();
				TotCalendarCountList.Clear();
				TotOtherCountList.Clear();
				TotFilesCountList.Clear();
				TotExportedCountList.Clear();
				iFileCountForDispaly = 0;
				FileProgress = 0;
				IntermediateProgress = 0;
				strPrevPath = "";
				flag12 = 0;
				TBProfilePath = "";
				iIMAPLoginType = 0;
				strDelimeter = "";
				// The name changes once per second, so two runs started in the same second get the
				// same root folder name.
				strIMAPFolderRoot = "TalsaTix_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
				SkipFile = false;
				IMAPAppendAlertReturnFlag = 0;
				imapClient = null;
				imapClientMK = null;
				Tab4FileStatusUpdateStr = "";
				Tab4FilesCountStatusUpdateStr = "";
				Tab4FolderStatusUpdateStr = "";
				Tab4FolderCountStatusUpdateStr = "";
				Tab4ItemStatusUpdateStr = "";
				Tab4ItemCountStatusUpdateStr = "";
				// The process ID in the name keeps two running copies of the program from writing
				// the same temp file.
				emlFilePath = Path.Combine(Path.GetTempPath(), Constants.PRODUCTNAMEDIR + "_append_" + Environment.ProcessId + ".eml");
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.ThreadInitializaion");
			}
		}

		public bool FindFileInInputList(string strPath)
		{
			// Exact, case-sensitive string match against the entries as they were added.
			return inputList.Contains(strPath);
		}

		public void HideXButton()
		{
			try
			{
				// Disables the close button; it stays visible. If View.Window is null, the
				// exception is caught and logged.
				View.Window.StandardWindowButton(NSWindowButton.CloseButton).Enabled = false;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.HideXButton");
			}
		}

		public void ShowXButton()
		{
			try
			{
				View.Window.StandardWindowButton(NSWindowButton.CloseButton).Enabled = true;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.ShowXButton");
			}
		}

		public void HideFirstProgressBar()
		{
			FirstProgressBar.StopAnimation(this);
			FirstProgressBar.Hidden = true;
		}

		public void EnableTab4BackButton()
		{
			BackButton.Hidden = false;
			BackButton.Enabled = true;
		}

		public void ShowAlert(string strMessage, string strInfo)
		{
			NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strMessage, InformativeText = strInfo };
			// RunModal blocks until the user closes the alert, so it must run on the main thread;
			// ScanErrorAlert therefore posts it there with BeginInvokeOnMainThread.
			alert.RunModal();
		}

		public void IMAPAlert()
		{
			ShowAlert("Connection failed", "Could not connect or log in to the mail server. Check the account details, the host and the port.");
		}

		public void IMAPLoginAlert()
		{
			ShowAlert("Login failed", "Invalid credentials. Check the email address and the password.");
		}

		public void IMAPTimeOutAlert()
		{
			ShowAlert("Connection timed out", "The mail server did not answer in time. Try again later.");
		}

		public void MboxErrorAlert()
		{
			ShowAlert("MBOX file creation failed", "An MBOX file could not be created at the destination.");
		}

		public void Tab4FileStatusUpdate()
		{
			Tab4FileCountStatusText.StringValue = Tab4FilesCountStatusUpdateStr;
			// Shows the mbox the PST was built from rather than the temp PST path.
			Tab4StatusText.StringValue = SourcePath(Tab4FileStatusUpdateStr);
		}

		// The workers read the PSTs the scan made from the mbox files; the user is shown the mbox.
		string SourcePath(string strPstPath)
		{
			string strMbox;
			// A path that the scan did not record is shown as it is.
			return scanPstSources.TryGetValue(strPstPath, out strMbox) ? strMbox : strPstPath;
		}

		public void Tab4FolderStatusUpdate()
		{
			Tab4FolderCountStatusText.StringValue = Tab4FolderCountStatusUpdateStr;
			Tab4StatusText2.StringValue = Tab4FolderStatusUpdateStr;
		}

		public void Tab4ItemStatusUpdate()
		{
			Tab4ItemCountStatusText.StringValue = Tab4ItemCountStatusUpdateStr;
			Tab4StatusText3.StringValue = Tab4ItemStatusUpdateStr;
		}

		/// <summary>
		/// One row per source the export has started: file, the four counts and its status. The
		/// worker grows the lists meanwhile, so a count it has not inserted yet shows as 0.
		/// </summary>
		public void UpdateExportStatus()
		{
			try
			{
				List<Tab4Table> rows = Tab4DataSourceObj.Tab4TableList;
				// The rows are rebuilt from scratch on each call, so repeated calls never
				// duplicate entries.
				rows.Clear();
				for (int i = 0; i < ExportedStatusList.Count; i++)
				{
					// For example, "0" followed by the temp path of x.mbox becomes the original
					// mbox path through SourcePath, which displays as "x.mbox". Past the end of
					// inputOSTFilesList, the name is left empty.
					string strFile = i < inputOSTFilesList.Count ? Path.GetFileName(SourcePath(inputOSTFilesList[i].Substring(1))) : "";
					rows.Add(new Tab4Table(strFile, CountAt(TotEmailCountList, i), CountAt(TotContactCountList, i), CountAt(TotCalendarCountList, i), CountAt(TotOtherCountList, i), ExportedStatusList[i]));
				}
				Tab4Table.ReloadData();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.UpdateExportStatus");
			}
		}

		static string CountAt(List<int> list, int i)
		{
			// Fills in "0" while the worker has not yet added this source's count.
			return i < list.Count ? list[i].ToString() : "0";
		}

		public void UpdateProgressBar()
		{
			SetProgress(FileProgress);
		}

		// IntermediateProgress adds up each folder's share over the whole run, so it is the
		// overall progress already; it only runs ahead of FileProgress.
		public void UpdateIntermediateProgressBar()
		{
			// With FileProgress 40 and IntermediateProgress 55, the bar shows 55; if
			// IntermediateProgress lags at 30, it stays at 40.
			SetProgress(Math.Max(FileProgress, IntermediateProgress));
		}

		void SetProgress(int iValue)
		{
			// Clamps to 0 to 100, so 130 shows as 100 and -5 as 0; the bar and Tab4FileCount
			// always get the same value.
			iValue = Math.Min(100, Math.Max(0, iValue));
			Tab4ProgressBar.DoubleValue = iValue;
			Tab4FileCount.DoubleValue = iValue;
		}

		public void OnExportComplete()
		{
			// A stopped run passes bDone false, so the bar stays where the stop left it instead of
			// jumping to 100.
			FinishExport(StopFlag ? "Conversion aborted" : "Conversion completed successfully", "Output: " + strDestFilePathForDisplay, !StopFlag);
		}

		public void OnExportCompleteInCaseOfError()
		{
			FinishExport("Conversion failed", "An error stopped the conversion; see the error log in Desktop/TalsaTix/" + Constants.PRODUCTNAMEDIR + ". Output: " + strDestFilePathForDisplay, false);
		}

		// Back on the main thread after a run: final counts, Show Report, close button and Back.
		void FinishExport(string strMessage, string strInfo, bool bDone)
		{
			try
			{
				HideFirstProgressBar();
				// Only a run that finished normally fills the bar to 100.
				if (bDone)
				{
					SetProgress(100);
				}
				// The final counts are loaded before the modal alert blocks, so they are visible
				// behind it.
				UpdateExportStatus();
				// The stop button is reused as the report button once the run is over.
				StopButton.Title = "Show Report";
				StopButton.Hidden = false;
				StopButton.Enabled = true;
				ShowXButton();
				EnableTab4BackButton();
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Informational, Icon = NSImage.ImageNamed(NSImageName.Info), MessageText = strMessage, InformativeText = strInfo };
				alert.RunModal();
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.FinishExport");
			}
		}
	}
}
