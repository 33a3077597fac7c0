/*
 * Runs the button and pop-up actions of a multi-page wizard built on an NSTabView. Next and Back
 * work out which tab item is selected and then select a neighbouring index, setting the
 * visibility, enablement and titles of the Back, Next and Stop buttons to match that page. Next on
 * the first page starts a scan on a BackgroundWorker. Next on the Tab31 page checks the required
 * fields for the chosen export type, copies control states into shared fields, prepares a
 * timestamped destination path and starts the export on another BackgroundWorker. The month and
 * year pop-ups add or remove the day entries 29, 30 and 31 to follow month length and leap years,
 * while Browse, Buy and Help open a folder picker or a URL.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// AppKit connects these outlet properties when the view is loaded from Interface Builder.
        /// The handlers below read them without null checks, so they rely on that connection having
        /// been made.
        /// </summary>
        [Outlet]
        private NSTextField Tab3Box4TextEmail { get; set; }
        [Outlet]
        private NSTextField Tab3Box4TextHost { get; set; }
        [Outlet]
        private NSTextField Tab3Box4TextPort { get; set; }
        [Outlet]
        private NSButton Tab3DefaultFolder { get; set; }
        [Outlet]
        private NSButton Tab3SingleVCF { get; set; }
        [Outlet]
        private NSTabViewItem Tab4 { get; set; }
        /// <summary>
        /// Set back to 0 through DoubleValue each time an export is started from the Tab31 page.
        /// </summary>
        [Outlet]
        private NSTextField Tab4FileCount { get; set; }
        [Outlet]
        private NSTextField Tab4FileCountStatusText { get; set; }
        [Outlet]
        private NSTextField Tab4FolderCountStatusText { get; set; }
        [Outlet]
        private NSTextField Tab4ItemCountStatusText { get; set; }
        /// <summary>
        /// Set back to 0 when an export starts, so a run never begins with the bar left over from
        /// an earlier run.
        /// </summary>
        [Outlet]
        private NSProgressIndicator Tab4ProgressBar { get; set; }
        [Outlet]
        private NSTextField Tab4StatusText { get; set; }
        [Outlet]
        private NSTextField Tab4StatusText2 { get; set; }
        [Outlet]
        private NSTextField Tab4StatusText3 { get; set; }
        [Outlet]
        private NSTableView Tab4Table { get; set; }
        [Outlet]
        private NSTableColumn Tab4TableColumn1 { get; set; }
        [Outlet]
        private NSTableColumn Tab4TableColumn2 { get; set; }
        [Outlet]
        private NSTableColumn Tab4TableColumn3 { get; set; }
        [Outlet]
        private NSTableColumn Tab4TableColumn4 { get; set; }
        /// <summary>
        /// Navigation compares TabView.Selected with the tab item outlets but selects pages by
        /// index (0 to 4). Those indices therefore depend on the order of the items inside this tab
        /// view.
        /// </summary>
        [Outlet]
        private NSTabView TabView { get; set; }

        /// <summary>
        /// Bound to the About button's action selector; the handler does nothing.
        /// </summary>
        [Export("AboutUsButtonClick:")]
        void AboutUsButtonClick(NSObject sender)
        {
        }

        /// <summary>
        /// Steps back one page. Each try block tests one tab item and, if it is selected, selects
        /// the index before it and returns: Tab2 goes to 0, Tab3 to 1, Tab31 to 2 and Tab4 to 3. At
        /// most one block acts per click. Each catch writes its own code (BBC01 to BBC04) to the
        /// error log, so the log shows which page's step failed.
        /// </summary>
        [Export("BackButtonClick:")]
        void BackButtonClick(NSObject sender)
        {
            try
            {
                if (TabView.Selected == Tab2)
                {
                    NSTabViewItem item = TabView.Item(0);
                    TabView.Select(item);

                    // On the first page Back is both disabled and hidden, because there is no
                    // earlier page to return to.
                    BackButton.Enabled = false;

                    BackButton.Hidden = true;
                    StopButton.Hidden = true;

                    NextButton.Enabled = true;
                    NextButton.Hidden = false;

                    NextButton.Title = "Next";

                    // Leaving Tab2 throws away the scan. The stop state is reset, the tree's node
                    // list is emptied and the outline is reloaded so it shows no stale rows. A
                    // later Next from the first page then scans from scratch.
                    Tab2StopButton.Enabled = true;
                    Tab2StopFlag = 0;

                    nodeTree.NodeList.Clear();
                    Tab2OutlineView.ReloadData();
                    return;
                }
            }
            catch (Exception ev)
            {
                // Formatting the exception with {0} uses its ToString, so the log line and the
                // alert hold the type, message and stack trace.
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.BBC01");
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                alert.RunModal();
                return;
            }

            try
            {
                if (TabView.Selected == Tab3)
                {
                    NSTabViewItem item = TabView.Item(1);
                    TabView.Select(item);

                    // Back stays visible and enabled because index 1 still has a page before it.
                    BackButton.Enabled = true;

                    BackButton.Hidden = false;
                    StopButton.Hidden = true;

                    NextButton.Enabled = true;
                    NextButton.Hidden = false;

                    NextButton.Title = "Next";
                    return;
                }
            }
            catch (Exception ev)
            {
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.BBC02");
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                alert.RunModal();
                return;
            }
            try
            {
                if (TabView.Selected == Tab31)
                {
                    // From Tab31 the view returns to index 2, the page that Next from Tab2 opens.
                    NSTabViewItem item = TabView.Item(2);
                    TabView.Select(item);

                    BackButton.Enabled = true;

                    BackButton.Hidden = false;
                    StopButton.Hidden = true;

                    NextButton.Enabled = true;
                    NextButton.Hidden = false;

                    NextButton.Title = "Next";
                    return;
                }
            }
            catch (Exception ev)
            {
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.BBC03");
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                alert.RunModal();
                return;
            }
            try
            {
                // Leaving the export page returns to index 3, the page that Next from Tab3 opens.
                // Next is titled Export again and Stop's title is set back to Stop. This is the
                // last block, so it needs no return.
                if (TabView.Selected == Tab4)
                {
                    NSTabViewItem item = TabView.Item(3);
                    TabView.Select(item);

                    NextButton.Title = "Export";

                    BackButton.Enabled = true;

                    BackButton.Hidden = false;
                    StopButton.Hidden = true;
                    StopButton.Title = "Stop";

                    NextButton.Enabled = true;
                    NextButton.Hidden = false;

                }
            }
            catch (Exception ev)
            {
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.BBC04");
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Lets the user pick one destination folder. Files cannot be chosen, and neither can more
        /// than one folder.
        /// </summary>
        [Export("BrowseButtonClick:")]
        void BrowseButtonClick(NSObject sender)
        {
            try
            {
                NSOpenPanel panel = NSOpenPanel.OpenPanel;
                panel.CanChooseFiles = false;
                panel.AllowsMultipleSelection = false;
                panel.CanChooseDirectories = true;
                // RunModal returns 1 for the OK button. Cancelling returns another value and
                // leaves the current destination as it was.
                if (panel.RunModal() == 1)
                {
                    var url = panel.Url.Path;
                    DestPathField.StringValue = url;
                    // strDestFilePathTab3 is the base folder. NextButtonClick appends a timestamp
                    // folder name to it when the export starts.
                    strDestFilePathTab3 = url;
                }
            }
            catch (Exception ev)
            {
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in BrowseButtonClick func");
                // The alert text holds both the failure and the fallback, so the user learns that
                // the Desktop is now the destination.
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = "Error003: Error occured during destination folder selection. " + strErr + " Desktop has been set as a destination folder.", Icon = NSImage.ImageNamed(NSImageName.Caution) };
                alert.RunModal();
                // The text field and the stored path are both set to the Desktop so they stay in
                // step with each other.
                DestPathField.StringValue = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                strDestFilePathTab3 = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }

        /// <summary>
        /// Opens Constants.BUYURL with the system's default handler.
        /// </summary>
        [Export("BuyButtonClick:")]
        void BuyButtonClick(NSObject sender)
        {
            try
            {
                // UseShellExecute = true hands the URL to the OS to open. Without it, newer .NET
                // runtimes would try to start the URL as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Constants.BUYURL) { UseShellExecute = true });
            }
            catch (Exception ev)
            {
                // Failures here are only logged; the user gets no alert.
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.BuyBottonClick func");
            }
        }

        /// <summary>
        /// Keeps the day pop-up in line with the chosen month. For Feb it works out leap year from
        /// the year pop-up and trims the list to 29 or 28 entries. For any other month it adds 29,
        /// 30 and 31 back.
        /// </summary>
        [Export("EMonthClick:")]
        void EMonthClick(NSObject sender)
        {
            if (EMonth.SelectedItem.Title == "Feb")
            {
                int iSelectedYear = Int32.Parse(EYear.SelectedItem.Title);
                // This is the Gregorian leap rule. 2024 is a leap year (divisible by 4, not by
                // 100). 1900 is not (divisible by 100 but not by 400). 2000 is (divisible by 400).
                if ((iSelectedYear % 4 == 0 && iSelectedYear % 100 != 0) || iSelectedYear % 400 == 0)
                {
                    // The selection is moved before the removals so it never rests on an entry
                    // that is about to go. Index 28 is the 29th entry of the list.
                    if (Int32.Parse(EDate.SelectedItem.Title) > 29)
                    {
                        EDate.SelectItem(28);
                    }
                    // Each removal has its own try so that a failure on one does not skip the
                    // next. Failures are ignored.
                    try
                    {
                        EDate.RemoveItem("30");
                    }
                    catch
                    {
                    }
                    try
                    {
                        EDate.RemoveItem("31");
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // In a non-leap February a selected day past 28 moves to index 27, the 28th
                    // entry, before 29, 30 and 31 are removed.
                    if (Int32.Parse(EDate.SelectedItem.Title) > 28)
                    {
                        EDate.SelectItem(27);
                    }
                    try
                    {
                        EDate.RemoveItem("29");
                    }
                    catch
                    {
                    }
                    try
                    {
                        EDate.RemoveItem("30");
                    }
                    catch
                    {
                    }
                    try
                    {
                        EDate.RemoveItem("31");
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // For any month other than Feb all three late days are offered again. The selected
                // index is saved first and selected again after the additions, so the user's day
                // stays chosen. Adding a title that already exists moves that item to the end
                // rather than duplicating it, so the three end up last and in order.
                nint sItem = EDate.IndexOfSelectedItem;
                try
                {
                    EDate.AddItem("29");
                }
                catch
                {
                }
                try
                {
                    EDate.AddItem("30");
                }
                catch
                {
                }
                try
                {
                    EDate.AddItem("31");
                }
                catch
                {
                }
                EDate.SelectItem(sItem);
            }
        }
        /// <summary>
        /// Does the same day-list fix-up as EMonthClick but is triggered by a change of year. It
        /// splits into four cases: leap or non-leap year, each with Feb or another month.
        /// </summary>
        [Export("EYearClick:")]
        void EYearClick(NSObject sender)
        {
            try
            {
                // x is the chosen year. A title that is not a number makes Parse throw, which the
                // outer catch logs as EC13.
                int x = Int32.Parse(EYear.SelectedItem.Title);
                if ((x % 4 == 0 && x % 100 != 0) || x % 400 == 0)
                {
                    if (EMonth.SelectedItem.Title == "Feb")
                    {
                        // Leap-year February: a day past 29 is moved to the 29th entry. Otherwise
                        // 29 is added back, since a non-leap February selection earlier may have
                        // removed it.
                        if (Int32.Parse(EDate.SelectedItem.Title) > 29)
                        {
                            try
                            {
                                EDate.SelectItem(28);

                            }
                            catch (Exception ev)
                            {
                                string strErr = string.Format("{0} exception caught", ev);
                                // Each step logs under its own code, EC01 to EC12, so the log
                                // shows which change failed. The steps after a failure still run.
                                Log.WriteErrorLog(" " + strErr + " in EC01");
                            }
                        }
                        else
                        {
                            try
                            {
                                EDate.AddItem("29");
                            }
                            catch (Exception ev)
                            {
                                string strErr = string.Format("{0} exception caught", ev);
                                Log.WriteErrorLog(" " + strErr + " in EC02");
                            }
                        }

                        // In both leap-February sub-cases 30 and 31 are then removed, leaving at
                        // most 29 days.
                        try
                        {
                            EDate.RemoveItem("30");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC03");
                        }
                        try
                        {
                            EDate.RemoveItem("31");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC04");
                        }

                    }
                    else
                    {
                        // Leap year with any other month: only 30 and 31 are added. The selected
                        // index is saved and restored around the additions.
                        nint sItem = EDate.IndexOfSelectedItem;
                        try
                        {
                            EDate.AddItem("30");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC05");
                        }
                        try
                        {
                            EDate.AddItem("31");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC06");
                        }
                        EDate.SelectItem(sItem);
                    }
                }
                else
                {
                    if (EMonth.SelectedItem.Title == "Feb")
                    {
                        // Non-leap February: a day past 28 is moved to the 28th entry (index 27)
                        // first. Then 29, 30 and 31 are removed.
                        if (Int32.Parse(EDate.SelectedItem.Title) > 28)
                        {
                            EDate.SelectItem(27);
                        }
                        try
                        {
                            EDate.RemoveItem("29");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC07");
                        }
                        try
                        {
                            EDate.RemoveItem("30");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC08");
                        }
                        try
                        {
                            EDate.RemoveItem("31");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC09");
                        }

                    }
                    else
                    {
                        // Non-leap year with any other month: 29, 30 and 31 are all added back,
                        // with the same save and restore of the selection.
                        nint sItem = EDate.IndexOfSelectedItem;
                        try
                        {
                            EDate.AddItem("29");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC10");
                        }
                        try
                        {
                            EDate.AddItem("30");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC11");
                        }
                        try
                        {
                            EDate.AddItem("31");
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in EC12");
                        }
                        EDate.SelectItem(sItem);
                    }


                }
                DateTime.IsLeapYear(x);
            }
            catch (Exception ev)
            {
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in EC13");
            }
        }

        /// <summary>
        /// Opens Constants.HELPURL through the shell, the same way the Buy button does. Failures
        /// are logged only.
        /// </summary>
        [Export("HelpButtonClick:")]
        void HelpButtonClick(NSObject sender)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Constants.HELPURL) { UseShellExecute = true });
            }
            catch (Exception ev)
            {
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.HelpButtonClick func");
            }

        }

        /// <summary>
        /// Advances one page. Each try block tests one tab item, handles it only if it is selected,
        /// then returns. Tab1 starts a scan in the background, Tab2 requires at least one selected
        /// item, Tab3 simply moves on, and Tab31 checks the settings and launches the export. Each
        /// catch logs its own NBC code.
        /// </summary>
        [Export("NextButtonClick:")]
        void NextButtonClick(NSObject sender)
        {
            try
            {
                if (TabView.Selected == Tab1)
                {

                    // If the Tab1 table list is empty nothing is scanned, and the user stays on
                    // the first page after the alert.
                    if (Tab1DataSourceObj.Tab1TableList.Count == 0)
                    {
                        NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = "You have not selected any files or folders.", Icon = NSImage.ImageNamed(NSImageName.Caution) };
                        alert.RunModal();
                        return;
                    }
                    // Next is disabled before the page switch and again below, so it cannot be
                    // pressed a second time while the scan is being started. In this method only
                    // the catch turns it back on.
                    NextButton.Enabled = false;
                    Tab2WaitCursor.Hidden = false;
                    Tab2ShowBusyCursor();
                    NSTabViewItem item = TabView.Item(1);
                    TabView.Select(item);

                    BackButton.Enabled = true;

                    BackButton.Hidden = false;
                    StopButton.Enabled = true;
                    StopButton.Hidden = true;

                    NextButton.Enabled = false;
                    NextButton.Hidden = false;

                    NextButton.Title = "Next";


                    // The page's wait messages are set on the main thread before the worker
                    // starts.
                    Tab2WaitMessage2.StringValue = "File(s) scanning is in progress";
                    Tab2WaitMessage.StringValue = " ";

                    // The scan runs in bkThreadTab1Next_DoWork on a BackgroundWorker thread, so
                    // this click returns right away and the UI stays responsive.
                    System.ComponentModel.BackgroundWorker backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
                    backgroundWorker2.DoWork += new System.ComponentModel.DoWorkEventHandler(bkThreadTab1Next_DoWork);
                    backgroundWorker2.RunWorkerAsync();
                    return;
                }
            }
            catch (Exception ev)
            {
                // On failure the busy cursor is stopped and Next is enabled again so the user can
                // retry.
                Tab2StopBusyCursor();
                NextButton.Enabled = true;
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.NBC01");
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                alert.RunModal();
                return;
            }

                try
                {
                    if (TabView.Selected == Tab2)
                    {
                        // Both lists are cleared first, so the count checked below reflects only
                        // what GetSelectedItems(nodeTree) adds on this call.
                        inputListFin.Clear();
                        inputListFinCount.Clear();
                        GetSelectedItems(nodeTree);
                        // Moves to index 2 only when something is selected. Otherwise an alert is
                        // shown and Tab2 stays on screen.
                        if (inputListFin.Count > 0)
                        {
                            NSTabViewItem item = TabView.Item(2);
                            TabView.Select(item);

                            BackButton.Enabled = true;
                            BackButton.Hidden = false;
                            StopButton.Hidden = true;
                            NextButton.Enabled = true;
                            NextButton.Hidden = false;
                            NextButton.Title = "Next";
                        }
                        else
                        {
                            NSAlert alert2 = new NSAlert() {AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "You have not selected any files or folders." };
                            alert2.RunModal();
                        }
                        return;
                    }
                }
                catch (Exception ev)
                {
                    string strErr = string.Format("{0} exception caught", ev);
                    Log.WriteErrorLog(" " + strErr + " in VC.NBC02");
                    NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                    alert.RunModal();
                    return;
                }


            try
            {
                if (TabView.Selected == Tab3)
                {
                    // Tab3 leads to index 3, and Next is relabelled Export because that page
                    // starts the export.
                    NSTabViewItem item = TabView.Item(3);
                    TabView.Select(item);

                    BackButton.Enabled = true;

                    BackButton.Hidden = false;
                    StopButton.Hidden = true;

                    NextButton.Enabled = true;
                    NextButton.Hidden = false;

                    NextButton.Title = "Export";
                    return;
                }
            }
            catch (Exception ev)
            {
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.NBC03");
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                alert.RunModal();
                return;
            }

            try
            {

                if (TabView.Selected == Tab31)
                {
                        // If GetTab3Filters returns false the click ends here and the page stays.
                        // If it throws, the error is only logged (NBC04.001) and the setup carries
                        // on.
                        try
                        {
                            if (!GetTab3Filters())
                            {
                                return;
                            }
                        }
                        catch (Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in VC.NBC04.001");
                        }
                        // The Tab4 results table is emptied and rebound with a new delegate before
                        // the field checks below. It is therefore already cleared even if one of
                        // those checks ends the click.
                        Tab4DataSourceObj.Tab4TableList.Clear();

                        Tab4Table.DataSource = Tab4DataSourceObj;
                        var TableDelegate = new Tab4TableDelegate(Tab4DataSourceObj);

                        Tab4Table.Delegate = TableDelegate;

                        Tab4Table.ReloadData();

                        // The required fields depend on the export type. IMAP needs email,
                        // password, host and port. Gmail, Yahoo, Outlook.com and Office 365 need
                        // email and password. Any other type needs a destination path. The first
                        // empty field stops the click with an alert that names it.
                        if (PopupExportType.SelectedItem.Title == "IMAP")
                        {
                            if (Tab3Box4EditEmail.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered IMAP email address." };
                                alert.RunModal();
                                return;
                            }
                            if (Tab3Box4EditPassword.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText="You have not entered IMAP password." };
                                alert.RunModal();
                                return;
                            }
                            if (Tab3Box4EditHost.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText="You have not entered IMAP host." };
                                alert.RunModal();
                                return;
                            }
                            if (Tab3Box4EditPort.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText="You have not entered IMAP port." };
                                alert.RunModal();
                                return;
                            }
                            else
                            {
                                // Stored trimmed of leading and trailing whitespace once all four
                                // IMAP fields are non-empty.
                                IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                                IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                                IMAPHost = Tab3Box4EditHost.StringValue.Trim();
                                IMAPPort = Tab3Box4EditPort.StringValue.Trim();
                            }
                        }
                        else if (PopupExportType.SelectedItem.Title == "Gmail")
                        {
                            if (Tab3Box4EditEmail.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Gmail email address." };
                                alert.RunModal();
                                return;
                            }
                            if (Tab3Box4EditPassword.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Gmail password." };
                                alert.RunModal();
                                return;
                            }
                            else
                            {
                                // For these providers only the email and password are stored.
                                // IMAPHost and IMAPPort are not assigned here.
                                IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                                IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                            }
                        }
                        else if (PopupExportType.SelectedItem.Title == "Yahoo")
                        {
                            if (Tab3Box4EditEmail.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Yahoo email address." };
                                alert.RunModal();
                                return;
                            }
                            if (Tab3Box4EditPassword.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Yahoo email password." };
                                alert.RunModal();
                                return;
                            }
                            else
                            {
                                IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                                IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                            }
                        }
                        else if (PopupExportType.SelectedItem.Title == "Outlook.com")
                        {
                            if (Tab3Box4EditEmail.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Outlook.com email address." };
                                alert.RunModal();
                                return;
                            }
                            if (Tab3Box4EditPassword.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Outlook.com email password." };
                                alert.RunModal();
                                return;
                            }
                            else
                            {
                                IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                                IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                            }
                        }else if (PopupExportType.SelectedItem.Title == "Office 365")
                        {
                            if (Tab3Box4EditEmail.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Office 365 email address." };
                                alert.RunModal();
                                return;
                            }
                            if (Tab3Box4EditPassword.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not entered Office 365 email password." };
                                alert.RunModal();
                                return;
                            }
                            else
                            {
                                IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                                IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                            }
                        }
                        else {
                            // Every type not matched above, Thunderbird included, needs a
                            // non-empty destination path.
                            if (DestPathField.StringValue.Length == 0)
                            {
                                NSAlert alert = new NSAlert() {AlertStyle = NSAlertStyle.Warning,Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Details Missing", InformativeText = "You have not selected destination path." }; alert.RunModal(); return;
                            }
                        }

                        // Index 4 is the progress page. Back is disabled and Next hidden while
                        // Stop is shown and enabled, so during the export Stop is the only one of
                        // these buttons left usable.
                        NSTabViewItem item = TabView.Item(4);
                        TabView.Select(item);
                        FirstProgressBar.Hidden = false;
                        FirstProgressBar.StartAnimation(this);
                        BackButton.Enabled = false;
                        BackButton.Hidden = false;
                        StopButton.Hidden = false;
                        StopButton.Enabled = true;

                        NextButton.Enabled = false;
                        NextButton.Hidden = true;


                        // The counters and progress displays start from zero each run, so values
                        // from a previous export do not carry over.
                        iFileCount = 0;

                        Tab4ProgressBar.DoubleValue = 0;
                        Tab4FileCount.DoubleValue = 0;
                        Tab4StatusText.StringValue = "";

                        IntermediateProgress = 0;

                        // GetSelectedExportType and the checkbox reads below copy the settings
                        // into fields at the moment Export is pressed.
                        GetSelectedExportType();
                        if (CheckPST1.State == NSCellStateValue.On)
                        {
                            bSelectedChcekBox1Val = true;
                        }
                        else
                        {
                            bSelectedChcekBox1Val = false;
                        }
                        try
                        {
                            // This read has its own try. If it fails, the error is logged under
                            // NBC0202 and bDefaultFolder keeps its previous value.
                            if (Tab3DefaultFolder.State == NSCellStateValue.On)
                            {
                                bDefaultFolder = true;
                            }
                            else
                            {
                                bDefaultFolder = false;
                            }
                        } catch(Exception ev)
                        {
                            string strErr = string.Format("{0} exception caught", ev);
                            Log.WriteErrorLog(" " + strErr + " in NBC0202 func");
                        }
                        // IndexOfSelectedItem is an nint and is narrowed to int here. With no
                        // selection AppKit reports -1.
                        SelectedNamingCon = (int)PopupNameCon.IndexOfSelectedItem;

                        // StopFlag is cleared before the worker starts, so a stop request from an
                        // earlier run does not carry into this one.
                        StopFlag = false;

                        DateTime dt = DateTime.Now;
                        // GetDateTimeFormats applies every standard format of the current culture
                        // to the current time, and entry 15 becomes the folder name. The text of
                        // that name therefore changes with the culture settings.
                        string strDateTime = dt.GetDateTimeFormats()[15];

                        //creating new folder
                        strDestFilePath = strDestFilePathTab3 + "/" + strDateTime;

                        // A timestamped subfolder is created only for types other than IMAP,
                        // Thunderbird, Gmail, Outlook.com, Yahoo and Office 365. For those listed
                        // types nothing is created here, though strDestFilePath still holds the
                        // joined path. If creation fails, the path falls back to the chosen folder
                        // itself.
                        if(PopupExportType.SelectedItem.Title != "IMAP" && PopupExportType.SelectedItem.Title != "Thunderbird" && PopupExportType.SelectedItem.Title != "Gmail" && PopupExportType.SelectedItem.Title != "Outlook.com" && PopupExportType.SelectedItem.Title != "Yahoo" && PopupExportType.SelectedItem.Title != "Office 365")
                        {
                            try
                            {
                                System.IO.Directory.CreateDirectory(strDestFilePath);
                            }
                            catch (Exception ev)
                            {
                                string strErr = string.Format("{0} exception caught", ev);
                                Log.WriteErrorLog(" " + strErr + " in VC.NBC04");
                                strDestFilePath = strDestFilePathTab3;
                            }
                        }
                        // Copies the final path, including any fallback, for display.
                        strDestFilePathForDisplay = strDestFilePath;
                        HideXButton();
                        System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();

                        // Outlook.com and Office 365 are exported by bkThreadTab4Next_DoWorkEWS.
                        // Every other type, IMAP, Gmail and Yahoo included, goes to
                        // bkThreadTab4Next_DoWork.
                        if (PopupExportType.SelectedItem.Title == "Outlook.com" || PopupExportType.SelectedItem.Title == "Office 365")
                        {
                            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(bkThreadTab4Next_DoWorkEWS);
                        }
                        else
                        {
                            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(bkThreadTab4Next_DoWork);
                        }
                    // singleVCFFlag is set after the handler is attached but before
                    // RunWorkerAsync, so it already holds the checkbox state when the worker
                    // begins.
                    if (Tab3SingleVCF.State == NSCellStateValue.On)
                        {
                            singleVCFFlag = true;
                        }
                        else
                        {
                            singleVCFFlag = false;
                        }
                        backgroundWorker.RunWorkerAsync();
             }
            }
            catch(Exception ev)
            {
                // A failure anywhere in the Tab31 setup hides the first progress bar again and
                // shows the exception in an alert, logged as NBC05.
                HideFirstProgressBar();
                string strErr = string.Format("{0} exception caught", ev);
                Log.WriteErrorLog(" " + strErr + " in VC.NBC05");
                NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = strErr };
                alert.RunModal();
            }
            }

    }
}
