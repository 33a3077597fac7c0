/*
 * These are the Cocoa action handlers for one main window: choosing the export type, editing a
 * start date from three popups, stopping a run, opening the support page, and managing the input
 * list of files and folders. The input handlers keep two parallel lists, the path list `inputList`
 * and the table rows in `Tab1DataSourceObj`, so that index i in one matches row i in the other.
 * After each change they rebind the table's data source and delegate and reload it. The stop
 * handlers only set shared flags after confirmation. Handlers that hit an exception log it, and
 * most also show it in a warning alert.
 */
using AppKit;
using Foundation;
using System;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Runs when the export type popup changes. It first resets every destination and account
        /// control to one baseline, then adjusts that baseline for the selected title, and finally
        /// sets the destination path. Because of the reset, switching from one type to another
        /// never leaves controls from the earlier choice visible. Any exception is logged under
        /// this method's name. No alert is shown, and the rest of the update is skipped.
        /// </summary>
        [Action("PopupExportTypeClick:")]
        private void PopupExportTypeClick(NSObject sender)
        {
            try
            {
                // Baseline for file-based exports: the destination folder and options boxes are
                // visible, and every control of the account box is hidden.
                this.Tab3Box2.Hidden = false;
                this.Tab3Box2DestText.Hidden = false;
                this.Tab3Box2DestEdit.Hidden = false;
                this.Tab3Box2DestBrowseButton.Hidden = false;
                this.Tab3Box3.Hidden = false;
                this.Tab3Box3C2.Hidden = false;
                this.Tab3Box3Text.Hidden = false;
                this.Tab3Box4.Hidden = true;
                // All three PST checkboxes start disabled. Only the first one is enabled again
                // below, and only for "PST". The other two stay disabled for every type in this
                // handler.
                this.CheckPST1.Enabled = false;
                this.CheckPst2.Enabled = false;
                this.CheckPST3.Enabled = false;
                this.Tab3Box4EditEmail.Hidden = true;
                this.Tab3Box4EditPassword.Hidden = true;
                this.Tab3Box4TeaxPass.Hidden = true;
                this.Tab3Box4TextEmail.Hidden = true;
                this.Tab3Box4Text.Hidden = true;
                this.Tab3Box4TextHost.Hidden = true;
                this.Tab3Box4EditHost.Hidden = true;
                this.Tab3Box4TextPort.Hidden = true;
                this.Tab3Box4EditPort.Hidden = true;
                this.Tab3DefaultFolder.Hidden = true;
                // The single-vCard option starts hidden and is shown only when the title is
                // exactly "vCard".
                Tab3SingleVCF.Hidden = true;
                // Titles are compared as exact strings, so a popup item renamed in the interface
                // falls through to the final else branch.
                if (this.PopupExportType.SelectedItem.Title == "PST")
                {
                    this.CheckPST1.Enabled = true;
                    this.PopupNameCon.Enabled = false;
                    Tab3SingleVCF.Hidden = true;
                }
                else if (this.PopupExportType.SelectedItem.Title == "ICS" || this.PopupExportType.SelectedItem.Title == "vCard" || this.PopupExportType.SelectedItem.Title == "CSV" || this.PopupExportType.SelectedItem.Title == "MBOX" || this.PopupExportType.SelectedItem.Title == "OLM")
                {
                    // These file formats share one setup: the PST option is off and the naming
                    // popup is disabled. Of these, only "vCard" also shows the single-file option.
                    this.CheckPST1.Enabled = false;
                    this.PopupNameCon.Enabled = false;
                    if (this.PopupExportType.SelectedItem.Title == "vCard")
                    {
                        Tab3SingleVCF.Hidden = false;
                    }
                    else
                    {
                        Tab3SingleVCF.Hidden = true;
                    }
                }
                else if (this.PopupExportType.SelectedItem.Title == "Thunderbird")
                {
                    // Thunderbird keeps the file-destination baseline. Its destination path is
                    // resolved separately in the Thunderbird block after this chain.
                    this.PopupNameCon.Enabled = false;
                }
                else if (this.PopupExportType.SelectedItem.Title == "IMAP")
                {
                    // Account-based targets replace the destination and options boxes with the
                    // account box, which holds email, password, host, port and default-folder
                    // controls.
                    this.Tab3Box2.Hidden = true;
                    this.Tab3Box2DestText.Hidden = true;
                    this.Tab3Box2DestEdit.Hidden = true;
                    this.Tab3Box2DestBrowseButton.Hidden = true;
                    this.Tab3Box3.Hidden = true;
                    this.Tab3Box3C2.Hidden = true;
                    this.Tab3Box3Text.Hidden = true;
                    this.Tab3Box4.Hidden = false;
                    this.Tab3Box4Text.Hidden = false;
                    // The box label is the only text set here, and each account branch sets its
                    // own label.
                    this.Tab3Box4Text.StringValue = "Enter IMAP details";
                    this.Tab3Box4EditEmail.Hidden = false;
                    this.Tab3Box4EditPassword.Hidden = false;
                    this.Tab3Box4TeaxPass.Hidden = false;
                    this.Tab3Box4TextEmail.Hidden = false;
                    this.Tab3Box4TextHost.Hidden = false;
                    this.Tab3Box4EditHost.Hidden = false;
                    this.Tab3Box4TextPort.Hidden = false;
                    this.Tab3Box4EditPort.Hidden = false;
                    // IMAP is the only branch that shows the host and port fields. The named
                    // services below keep them hidden and ask for email and password only.
                    this.Tab3DefaultFolder.Hidden = false;
                }
                else if (this.PopupExportType.SelectedItem.Title == "Gmail")
                {
                    this.Tab3Box2.Hidden = true;
                    this.Tab3Box2DestText.Hidden = true;
                    this.Tab3Box2DestEdit.Hidden = true;
                    this.Tab3Box2DestBrowseButton.Hidden = true;
                    this.Tab3Box3.Hidden = true;
                    this.Tab3Box3C2.Hidden = true;
                    this.Tab3Box3Text.Hidden = true;
                    this.Tab3Box4.Hidden = false;
                    this.Tab3Box4Text.Hidden = false;
                    this.Tab3Box4Text.StringValue = "Enter Gmail details";
                    this.Tab3Box4EditEmail.Hidden = false;
                    this.Tab3Box4EditPassword.Hidden = false;
                    this.Tab3Box4TeaxPass.Hidden = false;
                    this.Tab3Box4TextEmail.Hidden = false;
                    // For Gmail the host and port stay hidden, so only email, password and the
                    // default folder are collected.
                    this.Tab3Box4TextHost.Hidden = true;
                    this.Tab3Box4EditHost.Hidden = true;
                    this.Tab3Box4TextPort.Hidden = true;
                    this.Tab3Box4EditPort.Hidden = true;
                    this.Tab3DefaultFolder.Hidden = false;
                }
                else if (this.PopupExportType.SelectedItem.Title == "Yahoo")
                {
                    // Same layout as Gmail; only the label text differs.
                    this.Tab3Box2.Hidden = true;
                    this.Tab3Box2DestText.Hidden = true;
                    this.Tab3Box2DestEdit.Hidden = true;
                    this.Tab3Box2DestBrowseButton.Hidden = true;
                    this.Tab3Box3.Hidden = true;
                    this.Tab3Box3C2.Hidden = true;
                    this.Tab3Box3Text.Hidden = true;
                    this.Tab3Box4.Hidden = false;
                    this.Tab3Box4Text.Hidden = false;
                    this.Tab3Box4Text.StringValue = "Enter Yahoo details";
                    this.Tab3Box4EditEmail.Hidden = false;
                    this.Tab3Box4EditPassword.Hidden = false;
                    this.Tab3Box4TeaxPass.Hidden = false;
                    this.Tab3Box4TextEmail.Hidden = false;
                    this.Tab3Box4TextHost.Hidden = true;
                    this.Tab3Box4EditHost.Hidden = true;
                    this.Tab3Box4TextPort.Hidden = true;
                    this.Tab3Box4EditPort.Hidden = true;
                    this.Tab3DefaultFolder.Hidden = false;
                }
                else if (this.PopupExportType.SelectedItem.Title == "Outlook.com")
                {
                    // Same layout as Gmail; only the label text differs.
                    this.Tab3Box2.Hidden = true;
                    this.Tab3Box2DestText.Hidden = true;
                    this.Tab3Box2DestEdit.Hidden = true;
                    this.Tab3Box2DestBrowseButton.Hidden = true;
                    this.Tab3Box3.Hidden = true;
                    this.Tab3Box3C2.Hidden = true;
                    this.Tab3Box3Text.Hidden = true;
                    this.Tab3Box4.Hidden = false;
                    this.Tab3Box4Text.Hidden = false;
                    this.Tab3Box4Text.StringValue = "Enter Outlook.com details";
                    this.Tab3Box4EditEmail.Hidden = false;
                    this.Tab3Box4EditPassword.Hidden = false;
                    this.Tab3Box4TeaxPass.Hidden = false;
                    this.Tab3Box4TextEmail.Hidden = false;
                    this.Tab3Box4TextHost.Hidden = true;
                    this.Tab3Box4EditHost.Hidden = true;
                    this.Tab3Box4TextPort.Hidden = true;
                    this.Tab3Box4EditPort.Hidden = true;
                    this.Tab3DefaultFolder.Hidden = false;
                }
                else if (this.PopupExportType.SelectedItem.Title == "Office 365")
                {
                    // Same layout as Gmail; only the label text differs.
                    this.Tab3Box2.Hidden = true;
                    this.Tab3Box2DestText.Hidden = true;
                    this.Tab3Box2DestEdit.Hidden = true;
                    this.Tab3Box2DestBrowseButton.Hidden = true;
                    this.Tab3Box3.Hidden = true;
                    this.Tab3Box3C2.Hidden = true;
                    this.Tab3Box3Text.Hidden = true;
                    this.Tab3Box4.Hidden = false;
                    this.Tab3Box4Text.Hidden = false;
                    this.Tab3Box4Text.StringValue = "Enter Office 365 details";
                    this.Tab3Box4EditEmail.Hidden = false;
                    this.Tab3Box4EditPassword.Hidden = false;
                    this.Tab3Box4TeaxPass.Hidden = false;
                    this.Tab3Box4TextEmail.Hidden = false;
                    this.Tab3Box4TextHost.Hidden = true;
                    this.Tab3Box4EditHost.Hidden = true;
                    this.Tab3Box4TextPort.Hidden = true;
                    this.Tab3Box4EditPort.Hidden = true;
                    this.Tab3DefaultFolder.Hidden = false;
                }
                else
                {
                    // Any title not matched above reaches this branch. It is the only one that
                    // enables the naming popup `PopupNameCon`.
                    this.CheckPST1.Enabled = false;
                    this.PopupNameCon.Enabled = true;
                    Tab3SingleVCF.Hidden = true;
                }
                // The destination path is chosen in a second step, separate from the control
                // layout. Thunderbird uses the path that was found for it, and every other type,
                // account types included, gets the user's Desktop.
                if (this.PopupExportType.SelectedItem.Title == "Thunderbird")
                {
                    // `FindThunderbirdPath` signals failure with the literal string "Not Found"
                    // rather than null, so that exact text is what gets checked.
                    string pFilePath = this.FindThunderbirdPath();
                    if (!(pFilePath != "Not Found"))
                    {
                        // Sets `TBInstallFlag` to 1, clears the destination field and shows the
                        // Thunderbird help text, so no stale path is left in place.
                        this.TBInstallFlag = 1;
                        this.DestPathField.StringValue = "";
                        this.Tab3Box2THelp.Hidden = false;
                        NSAlert nSAlert = new NSAlert();
                        nSAlert.AlertStyle = NSAlertStyle.Warning;
                        nSAlert.Icon = NSImage.ImageNamed(NSImageName.Computer);
                        nSAlert.MessageText = Constants.TAB3_TB_HELP_TEXT;
                        // The handler stops after the alert, so `strDestFilePathTab3` keeps
                        // whatever value it held before.
                        nSAlert.RunModal();
                        return;
                    }
                    // The found path is stored both in the field that holds the destination value
                    // and in the visible text field.
                    this.strDestFilePathTab3 = pFilePath;
                    this.DestPathField.StringValue = pFilePath;
                    this.Tab3Box2THelp.Hidden = true;
                }
                else
                {
                    this.Tab3Box2THelp.Hidden = true;
                    // The Desktop is the default destination. It replaces any path chosen earlier
                    // each time the type changes.
                    this.strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    DestPathField.StringValue = strDestFilePathTab3;
                }
            }
            catch (Exception e)
            {
                // `String.Format` with the exception object includes its type, message and stack
                // trace in the log line.
                string Str = String.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + Str + " in PopupExportTypeClick func");
                return;
            }
        }

        /// <summary>
        /// Runs when the start-month popup changes. It keeps the day popup `SDate` consistent with
        /// February in the selected year: days 30 and 31 are removed (and 29 too in a common year),
        /// or days 29 to 31 are restored for other months. A selected day that would become invalid
        /// is moved to the last valid day first.
        /// </summary>
        [Action("SMonthClick:")]
        private void SMonthClick(NSObject sender)
        {
            // Months are matched by their popup title, so only the exact text "Feb" triggers the
            // February rules.
            if (this.SMonth.SelectedItem.Title == "Feb")
            {
                // `int.Parse` throws on a year title that is not numeric. No catch surrounds this,
                // so the exception leaves the handler.
                int year = int.Parse(this.SYear.SelectedItem.Title);
                // Gregorian leap-year rule. 2024 % 4 == 0 and 2024 % 100 != 0 gives a leap year.
                // 2100 is divisible by 100 but not 400, so it is common. 2000 is divisible by 400,
                // so it is leap.
                if ((year % 4 == 0 && year % 100 != 0) || year % 400 == 0)
                {
                    // The selection is moved before the items are removed, so it never points at
                    // an entry that is about to disappear.
                    if (int.Parse(this.SDate.SelectedItem.Title) > 29)
                    {
                        // Index 28 is the 29th entry, the last day kept in a leap-year February.
                        this.SDate.SelectItem(28);
                    }
                    // Each removal gets its own empty catch, so a failing call for one day does
                    // not stop the next removal. The remove calls target titles that may already
                    // be gone from an earlier change.
                    try
                    {
                        this.SDate.RemoveItem("30");
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.SDate.RemoveItem("31");
                    }
                    catch
                    {
                    }
                    // Nothing re-adds "29" on this path. Selecting February in a leap year right
                    // after a common-year February leaves 28 days listed until the year handler
                    // adds it back.
                    return;
                }
                else
                {
                    // Common-year February: a selected day of 29 or higher moves to index 27, the
                    // 28th entry.
                    if (int.Parse(this.SDate.SelectedItem.Title) > 28)
                    {
                        this.SDate.SelectItem(27);
                    }
                    // Removes days 29, 30 and 31 in turn. Each has its own empty catch so that an
                    // absent title does not block the others.
                    try
                    {
                        this.SDate.RemoveItem("29");
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.SDate.RemoveItem("30");
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.SDate.RemoveItem("31");
                    }
                    catch
                    {
                    }
                    return;
                }
            }
            else
            {
                // The selected index is saved first because adding items can shift positions, and
                // it is restored afterwards.
                nint indexOfSelectedItem = this.SDate.IndexOfSelectedItem;
                try
                {
                    // In AppKit, adding a title that already exists removes the old item and
                    // appends the new one. Adding 29, 30 and 31 in that order therefore always
                    // leaves them at the end in ascending order.
                    this.SDate.AddItem("29");
                }
                catch
                {
                }
                try
                {
                    this.SDate.AddItem("30");
                }
                catch
                {
                }
                try
                {
                    this.SDate.AddItem("31");
                }
                catch
                {
                }
                // The saved index is still valid, because days 1 to 28 never move and the re-added
                // days keep their relative order.
                this.SDate.SelectItem(indexOfSelectedItem);
                return;
            }
        }

        /// <summary>
        /// Handles the shared button whose title decides its role. "Stop" asks for confirmation and
        /// then sets `StopFlag`, and "Show Report" opens the saving log. This handler does not halt
        /// any work itself; it only sets the flag.
        /// </summary>
        [Action("StopButtonClick:")]
        private void StopButtonClick(NSObject sender)
        {
            try
            {
                // The branch is picked by the button title, so the code elsewhere that renames the
                // button controls what a click does.
                if (this.StopButton.Title == "Stop")
                {
                    NSAlert nSAlert = new NSAlert();
                    nSAlert.AlertStyle = NSAlertStyle.Informational;
                    nSAlert.InformativeText = "Are you sure, you want to stop ?";
                    nSAlert.Icon = NSImage.ImageNamed(NSImageName.Computer);
                    nSAlert.MessageText = "Aborted";
                    nSAlert.AddButton("Ok");
                    nSAlert.AddButton("Cancel");
                    // 1000 is AppKit's first-button return value. Here that is "Ok", the first
                    // button added, so Cancel or closing the alert leaves `StopFlag` unchanged.
                    if (nSAlert.RunModal() == 1000)
                    {
                        this.StopFlag = true;
                        return;
                    }
                }
                else
                {
                    // Any title other than "Stop" or "Show Report" makes the click do nothing.
                    if(this.StopButton.Title == "Show Report")
                    {
                        // The report is the SavingLog.txt that Log.WriteLog writes under the user's Desktop.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/TalsaTix/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt") { UseShellExecute = true });
                    }
                }
            }
            catch (Exception e)
            {
                string Str = String.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + Str + " in VC.T4StopButtonClick func");
                return;
            }
        }

        /// <summary>
        /// Opens `Constants.SUPPORTURL` in the default handler through the shell. A failure is
        /// logged but not shown to the user.
        /// </summary>
        [Action("SuportBottonClick:")]
        private void SuportBottonClick(NSObject sender)
        {
            try
            {
                // `UseShellExecute = true` is needed so the OS opens the URL with its registered
                // handler instead of trying to run it as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Constants.SUPPORTURL) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                string Str = String.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + Str + " in VC.SuportBottonClick func");
                return;
            }
        }

        /// <summary>
        /// Runs when the start-year popup changes. It applies the same February day rules as the
        /// month handler, since a change of year can turn February 29 valid or invalid. Unlike the
        /// month handler, it re-adds "29" for a leap-year February.
        /// </summary>
        [Action("SYearClick:")]
        private void SYearClick(NSObject sender)
        {
            // Same year parsing and leap-year test as in `SMonthClick`. A non-numeric title throws
            // here with no catch.
            int year = int.Parse(this.SYear.SelectedItem.Title);
            if ((year % 4 == 0 && year % 100 != 0) || year % 400 == 0)
            {
                if (this.SMonth.SelectedItem.Title == "Feb")
                {
                    // A selected day of 30 or 31 is pulled back to index 28, the 29th entry.
                    // Otherwise "29" is added back, in case an earlier common-year change removed
                    // it.
                    if (int.Parse(this.SDate.SelectedItem.Title) > 29)
                    {
                        try
                        {
                            this.SDate.SelectItem(28);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // If "29" already exists, this moves it to the end, which is still its
                        // place because 30 and 31 are removed just below.
                        try
                        {
                            this.SDate.AddItem("29");
                        }
                        catch
                        {
                        }
                    }
                    // Remove 30 and 31 in turn. Each has its own empty catch so that an absent
                    // title does not block the other.
                    try
                    {
                        this.SDate.RemoveItem("30");
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.SDate.RemoveItem("31");
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Leap year and not February: 30 and 31 are restored, and the saved index is
                    // selected again so the chosen day does not change.
                    nint indexOfSelectedItem = this.SDate.IndexOfSelectedItem;
                    try
                    {
                        this.SDate.AddItem("30");
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.SDate.AddItem("31");
                    }
                    catch
                    {
                    }
                    this.SDate.SelectItem(indexOfSelectedItem);
                }
            }
            else if (this.SMonth.SelectedItem.Title == "Feb")
            {
                // Common year in February: a selected day of 29 or higher moves to index 27, the
                // 28th entry, then days 29 to 31 are removed.
                if (int.Parse(this.SDate.SelectedItem.Title) > 28)
                {
                    this.SDate.SelectItem(27);
                }
                try
                {
                    this.SDate.RemoveItem("29");
                }
                catch
                {
                }
                try
                {
                    this.SDate.RemoveItem("30");
                }
                catch
                {
                }
                try
                {
                    this.SDate.RemoveItem("31");
                }
                catch
                {
                }
            }
            else
            {
                // Common year and not February: all of 29 to 31 are restored, and the previous
                // selection index is put back afterwards.
                nint indexOfSelectedItem2 = this.SDate.IndexOfSelectedItem;
                try
                {
                    this.SDate.AddItem("29");
                }
                catch
                {
                }
                try
                {
                    this.SDate.AddItem("30");
                }
                catch
                {
                }
                try
                {
                    this.SDate.AddItem("31");
                }
                catch
                {
                }
                this.SDate.SelectItem(indexOfSelectedItem2);
            }
        }

        /// <summary>
        /// Lets the user pick one or more files and appends each new path to both `inputList` and
        /// the table rows, then rebinds and reloads the table. NullReferenceException,
        /// ArgumentNullException and any other exception are each logged with their own suffix and
        /// shown in an alert.
        /// </summary>
        [Action("Tab1AddFilesClick:")]
        private void Tab1AddFilesClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                openPanel.CanChooseFiles = true;
                openPanel.AllowsMultipleSelection = true;
                openPanel.CanChooseDirectories = false;
                // 1 is the OK response of the panel's modal run. Cancelling skips the whole block,
                // and the table is not reloaded.
                if (openPanel.RunModal() == 1)
                {
                    var urls = openPanel.Urls;
                    foreach (var item in urls)
                    {
                        var path = item.Path;
                        // Each file is opened as an mboxrd store and disposed right away, which
                        // acts as a readability check. If it throws, the loop ends in a catch, and
                        // the files after it in the selection are not handled.
                        new Aspose.Email.Storage.Mbox.MboxrdStorageReader(path, false).Dispose();
                        // Duplicates are found by exact path, so a file already in the list is
                        // skipped without a message.
                        if (!FindFileInInputList(path))
                        {
                            inputList.Add(path);
                            // Both lists are appended together so that `inputList` index i and
                            // table row i describe the same entry. Remove and Remove All depend on
                            // this.
                            Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(path));
                        }
                    }
                    // The data source and a new delegate are set again on every change before the
                    // reload.
                    this.Tab1Table.DataSource = this.Tab1DataSourceObj;
                    this.Tab1Table.Delegate = new Tab1TableDelegate(this.Tab1DataSourceObj);
                    this.Tab1Table.ReloadData();
                    return;
                }
            }
            catch (NullReferenceException ex)
            {
                // The alert shows the full exception text, stack trace included, as its message.
                string text = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + text + " in VC.Tab1AddFilesClick01 func");
                NSAlert nSAlert2 = new NSAlert();
                nSAlert2.AlertStyle = NSAlertStyle.Warning;
                nSAlert2.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert2.MessageText = text;
                nSAlert2.RunModal();
            }
            catch (ArgumentNullException ex2)
            {
                string text2 = String.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + text2 + " in VC.Tab1AddFilesClick02 func");
                NSAlert nSAlert3 = new NSAlert();
                nSAlert3.AlertStyle = NSAlertStyle.Warning;
                nSAlert3.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert3.MessageText = text2;
                nSAlert3.RunModal();
            }
            catch (Exception ex3)
            {
                string text3 = String.Format("{0} exception caught", ex3);
                Log.WriteErrorLog(" " + text3 + " in VC.Tab1AddFilesClick03 func");
                NSAlert nSAlert4 = new NSAlert();
                nSAlert4.AlertStyle = NSAlertStyle.Warning;
                nSAlert4.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert4.MessageText = text3;
                nSAlert4.RunModal();
            }
        }

        /// <summary>
        /// Lets the user pick one or more folders and adds them the same way as files, except that
        /// the duplicate-check key in `inputList` has a "_D" suffix.
        /// </summary>
        [Action("Tab1AddFolderClick:")]
        private void Tab1AddFolderClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                openPanel.CanChooseFiles = false;
                openPanel.AllowsMultipleSelection = true;
                openPanel.CanChooseDirectories = true;
                if (openPanel.RunModal() == 1)
                {
                    var urls = openPanel.Urls;
                    foreach (var item in urls)
                    {
                        var addedFilePath = item.Path; // file path
                        var dummyPath = addedFilePath; // file path
                        // Example: choosing folder /x/mail stores "/x/mail_D" in `inputList` but
                        // shows "/x/mail" in the table. A folder and a file with the same path
                        // therefore count as different entries, and adding the same folder twice
                        // is caught.
                        dummyPath += "_D"; // dummy path for duplicates check
                        if (!FindFileInInputList(dummyPath))
                        {
                            inputList.Add(dummyPath);
                            // The table row gets the real path, not the suffixed key, so code that
                            // reads paths from `inputList` sees the "_D" form for folders.
                            Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(addedFilePath));
                        }
                    }
                    // The table is rebound and reloaded only when the panel returned OK.
                    this.Tab1Table.DataSource = this.Tab1DataSourceObj;
                    this.Tab1Table.Delegate = new Tab1TableDelegate(this.Tab1DataSourceObj);
                    this.Tab1Table.ReloadData();
                    return;
                }
            }
            catch (NullReferenceException ex)
            {
                string text = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + text + " in VC.Tab1AddFolderClick01 func");
                NSAlert nSAlert = new NSAlert();
                nSAlert.AlertStyle = NSAlertStyle.Warning;
                nSAlert.MessageText = text;
                nSAlert.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert.RunModal();
            }
            catch (ArgumentNullException ex2)
            {
                string text2 = String.Format("{0} exception caught", ex2);
                Log.WriteErrorLog(" " + text2 + " in VC.Tab1AddFolderClick02 func");
                NSAlert nSAlert2 = new NSAlert();
                nSAlert2.AlertStyle = NSAlertStyle.Warning;
                nSAlert2.MessageText = text2;
                nSAlert2.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert2.RunModal();
            }
            catch (Exception ex3)
            {
                string text3 = String.Format("{0} exception caught", ex3);
                Log.WriteErrorLog(" " + text3 + " in VC.Tab1AddFolderClick03 func");
                NSAlert nSAlert3 = new NSAlert();
                nSAlert3.AlertStyle = NSAlertStyle.Warning;
                nSAlert3.MessageText = text3;
                nSAlert3.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert3.RunModal();
            }
        }

        /// <summary>
        /// Empties the table rows and `inputList` together, so the two parallel lists stay aligned
        /// at zero entries.
        /// </summary>
        [Action("Tab1RemoveAllClick:")]
        private void Tab1RemoveAllClick(NSObject sender)
        {
            try
            {
                // The rows are cleared and the table reloaded before `inputList` is cleared. An
                // exception in between would leave `inputList` holding entries the table no longer
                // shows.
                this.Tab1DataSourceObj.Tab1TableList.Clear();
                this.Tab1Table.DataSource = this.Tab1DataSourceObj;
                this.Tab1Table.Delegate = new Tab1TableDelegate(this.Tab1DataSourceObj);
                this.Tab1Table.ReloadData();
                this.inputList.Clear();
            }
            catch (Exception ex)
            {
                string text = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + text + " in VC.Tab1RemoveAllClick func");
                NSAlert nSAlert = new NSAlert();
                nSAlert.AlertStyle = NSAlertStyle.Warning;
                nSAlert.MessageText = text;
                nSAlert.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert.RunModal();
            }
        }

        /// <summary>
        /// Removes the selected table rows, together with the matching `inputList` entries, by
        /// index. With no selection it shows a warning alert and changes nothing.
        /// </summary>
        [Action("Tab1RemoveClick:")]
        private void Tab1RemoveClick(NSObject sender)
        {
            try
            {
                NSIndexSet selectedRows = this.Tab1Table.SelectedRows;
                // An empty selection returns right after the alert, without rebinding or reloading
                // the table.
                if (selectedRows.Count == 0)
                {
                    NSAlert nSAlert = new NSAlert();
                    nSAlert.AlertStyle = NSAlertStyle.Warning;
                    nSAlert.MessageText = "You have not selected any files or folders.";
                    nSAlert.Icon = NSImage.ImageNamed(NSImageName.Computer);
                    nSAlert.RunModal();
                    return;
                }
                // `count` is the number of rows already removed. Each removal shifts the later
                // rows up by one, so later indices are adjusted by it.
                int count = 0;
                // The index set is walked in ascending order. Example: selected rows 2 and 5
                // remove index 2, then index 5 - 1 = 4, which is the original row 5.
                foreach (uint selectedRow in selectedRows)
                {
                    // The same adjusted index is removed from both lists, which keeps them
                    // parallel.
                    this.inputList.RemoveAt((int)selectedRow - count);
                    this.Tab1DataSourceObj.Tab1TableList.RemoveAt((int)selectedRow - count);
                    count++;
                }
                this.Tab1Table.DataSource = this.Tab1DataSourceObj;
                this.Tab1Table.Delegate = new Tab1TableDelegate(this.Tab1DataSourceObj);
                this.Tab1Table.ReloadData();
            }
            catch (Exception ex)
            {
                // An out-of-range index, for example when the lists have drifted out of step, is
                // logged and shown in an alert here.
                string text = String.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + text + " in VC.Tab1RemoveClick func");
                NSAlert nSAlert2 = new NSAlert();
                nSAlert2.AlertStyle = NSAlertStyle.Warning;
                nSAlert2.MessageText = text;
                nSAlert2.Icon = NSImage.ImageNamed(NSImageName.Computer);
                nSAlert2.RunModal();
            }
        }

        /// <summary>
        /// Confirms and then sets `Tab2StopFlag` to 1. The flag is an int, unlike the bool
        /// `StopFlag`. Only "Ok", the first button added, sets it.
        /// </summary>
        [Action("Tab2StopButtonClick:")]
        private void Tab2StopButtonClick(NSObject sender)
        {
            NSAlert nSAlert = new NSAlert();
            nSAlert.AlertStyle = NSAlertStyle.Informational;
            nSAlert.InformativeText = "Are you sure, you want to stop ?";
            nSAlert.Icon = NSImage.ImageNamed(NSImageName.Computer);
            nSAlert.MessageText = "Aborted";
            nSAlert.AddButton("Ok");
            nSAlert.AddButton("Cancel");
            // 1000 is AppKit's first-button return, which here is the "Ok" button.
            if (nSAlert.RunModal() == 1000)
            {
                this.Tab2StopFlag = 1;
            }
        }

        /// <summary>
        /// Enables or disables every filter control (date range, start and end date popups, from,
        /// to, subject, folder and attachment options) based on the main filter checkbox.
        /// </summary>
        [Action("Tab31Check1Click:")]
        private void Tab31Check1Click(NSObject sender)
        {
            NSCellStateValue state = this.Tab31Check1.State;
            // Only On and Off are handled. A Mixed state leaves the controls unchanged.
            if (state == NSCellStateValue.On)
            {
                this.Tab31Check1DateRangeCheck.Enabled = true;
                this.Tab31Check1FromCheck.Enabled = true;
                this.Tab31Check1FromText.Enabled = true;
                this.SDate.Enabled = true;
                this.EDate.Enabled = true;
                this.SMonth.Enabled = true;
                this.EMonth.Enabled = true;
                this.SYear.Enabled = true;
                this.EYear.Enabled = true;
                this.Tab31Check1ToCheck.Enabled = true;
                this.Tab31Check1ToText.Enabled = true;
                this.Tab31Check1SubCheck.Enabled = true;
                this.Tab31Check1SubText.Enabled = true;
                this.Tab31Check1ExEmFolCheck.Enabled = true;
                this.Tab31Check1ExFolCheck.Enabled = true;
                this.Tab31Check1ExFolText.Enabled = true;
                this.Tab31Check1ExAttCheck.Enabled = true;
                this.Tab31Check1InAttCheck.Enabled = true;
            }
            // The Off branch disables the same set of controls the On branch enables, so toggling
            // twice restores the earlier state.
            if (state == NSCellStateValue.Off)
            {
                this.Tab31Check1DateRangeCheck.Enabled = false;
                this.Tab31Check1FromCheck.Enabled = false;
                this.Tab31Check1FromText.Enabled = false;
                this.SDate.Enabled = false;
                this.EDate.Enabled = false;
                this.SMonth.Enabled = false;
                this.EMonth.Enabled = false;
                this.SYear.Enabled = false;
                this.EYear.Enabled = false;
                this.Tab31Check1ToCheck.Enabled = false;
                this.Tab31Check1ToText.Enabled = false;
                this.Tab31Check1SubCheck.Enabled = false;
                this.Tab31Check1SubText.Enabled = false;
                this.Tab31Check1ExEmFolCheck.Enabled = false;
                this.Tab31Check1ExFolCheck.Enabled = false;
                this.Tab31Check1ExFolText.Enabled = false;
                this.Tab31Check1InAttCheck.Enabled = false;
                this.Tab31Check1ExAttCheck.Enabled = false;
            }
        }

        /// <summary>
        /// Makes the two attachment checkboxes mutually exclusive. Turning this one on turns the
        /// include option off. Turning it off leaves the other unchanged, so both can be off at
        /// once.
        /// </summary>
        [Action("Tab31Check1ExAttClick:")]
        private void Tab31Check1ExAttClick(NSObject sender)
        {
            if (this.Tab31Check1ExAttCheck.State == NSCellStateValue.On)
            {
                this.Tab31Check1InAttCheck.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Mirror of `Tab31Check1ExAttClick`: turning include on turns exclude off. At most one of
        /// the two is ever on after a click.
        /// </summary>
        [Action("Tab31Check1InAttClick:")]
        private void Tab31Check1InAttClick(NSObject sender)
        {
            if (this.Tab31Check1InAttCheck.State == NSCellStateValue.On)
            {
                this.Tab31Check1ExAttCheck.State = NSCellStateValue.Off;
            }
        }
    }
}
