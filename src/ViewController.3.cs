/*
 * Runs the background export of Outlook storage files into an Exchange mailbox over EWS, and holds
 * helpers for CSV rows, file naming, the encrypted product config file and the license dialog
 * segue. The DoWork handler logs in through Tab2EWS_Login. It then works through inputOSTFilesList
 * one entry at a time: it creates or reuses a dated destination folder, opens the file with Aspose
 * PersonalStorage and passes its root folder to ReadFolderStructureEWS. Progress, status and
 * per-file counts live in shared fields and lists such as StopFlag, iFileCount, ExportedStatusList
 * and the Tot*CountList lists. UI updates are queued with BeginInvokeOnMainThread because the
 * worker runs off the main thread. The config helpers store one encrypted entry per line, and
 * CheckProductType and the segue handler read the "PType:" entry to decide which license state and
 * menu items to show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Mapi;
using Aspose.Email.Tools.Search;
using Aspose.Email;
using Aspose.Email.Mime;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MailKit.Net.Imap;
using MailKit;
using MailKit.Search;
using MailKit.Security;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
        /// <summary>
        /// BackgroundWorker DoWork handler, so it runs off the main thread and every UI step is
        /// queued with BeginInvokeOnMainThread. It writes a log header, logs into EWS and then
        /// exports each entry of inputOSTFilesList into a mailbox folder. It finishes by writing
        /// the totals and deleting temporary files, then queues OnExportComplete; failures queue
        /// one of the error completions instead. StopFlag is checked between files, so a file
        /// already started is finished before the loop stops.
        /// </summary>
        private void bkThreadTab4Next_DoWorkEWS(object sender, DoWorkEventArgs eArgs)
        {
            // The header is written in its own try so that a logging failure is recorded and the
            // export still goes on.
            try
            {
                Log.WriteLog("\n\n");
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("Start Date & Time : " + DateTime.Now.ToString());
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("\n");
            }
            catch (Exception ex)
            {
                string strE1 = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strE1 + " in VC.Thread01");
            }

            try
            {

                string strExportingType = GetExportTypeString(iExportType);
                Log.WriteLog("Saving Type : " + strExportingType);
                Log.WriteLog("\n");
                ThreadInitializaion();

                try
                {
                    int iIOSTFileCount = 0;
                    List<string> folderNameList = new List<string>();
                    PersonalStorage pstReaderSaveEML = null;

                    // Both operands are ints, so this is integer division: three files give 33 per
                    // file and seven give 14. An empty list throws DivideByZeroException here,
                    // which the catch at the end of this try turns into
                    // OnExportCompleteInCaseOfError.
                    ProgressValue = 100 / inputOSTFilesList.Count;
                    int iTotFiles = inputOSTFilesList.Count;

                    // Neither fi nor fiRoot is assigned in this method; fi is reset to fiRoot for
                    // each file before being handed to ReadFolderStructureEWS.
                    FolderInfo fi = null, fiRoot = null;
                    iIMAPFolderCount = 1;
                    DateTime dt1 = System.DateTime.Now;
                    // The folder-name date is dates[15], the sixteenth entry that
                    // GetDateTimeFormats returns for the current culture, so the folder name
                    // follows the user's locale settings.
                    string[] dates = dt1.GetDateTimeFormats();

                    // Only export types 11 and 15 go on to log in and export. Any other value
                    // unwinds the UI and returns without touching a file.
                    if( iExportType == 15 || iExportType == 11 )
                    {
                        if (inputOSTFilesList.Count > 0)
                        {
                            try
                            {
                                iAsyncThreadRet = 0;
                                // The login runs on a pool thread while this worker thread waits
                                // for it.
                                var getInboxFoldersAsync = Task.Run(() => Tab2EWS_Login());

                                // Polls every 100 ms until iAsyncThreadRet is no longer 0. There
                                // is no timeout, so the worker waits for as long as that field
                                // stays 0.
                                while (iAsyncThreadRet == 0)
                                {
                                    Thread.Sleep(100);
                                }

                                // A login result of 1 shows the IMAP alert, restores the buttons
                                // and goes back a step. The five calls are queued to the main
                                // thread in this order and the worker returns at once.
                                if(getInboxFoldersAsync.Result == 1)
                                {
                                    BeginInvokeOnMainThread(() => { IMAPAlert(); });
                                    BeginInvokeOnMainThread(() => { HideFirstProgressBar(); });
                                    BeginInvokeOnMainThread(() => { ShowXButton(); });
                                    BeginInvokeOnMainThread(() => { EnableTab4BackButton(); });
                                    BeginInvokeOnMainThread(() => { BackButtonClick(null); });
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception during login gets the same alert-and-back sequence
                                // as a login that returned 1.
                                string strE1 = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strE1 + " in VC.Thread0201");
                                BeginInvokeOnMainThread(() => { IMAPAlert(); });
                                BeginInvokeOnMainThread(() => { HideFirstProgressBar(); });
                                BeginInvokeOnMainThread(() => { ShowXButton(); });
                                BeginInvokeOnMainThread(() => { EnableTab4BackButton(); });
                                BeginInvokeOnMainThread(() => { BackButtonClick(null); });
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Export types other than 11 and 15 only restore the UI and go back, with
                        // no alert.
                        BeginInvokeOnMainThread(() => { HideFirstProgressBar(); });
                        BeginInvokeOnMainThread(() => { ShowXButton(); });
                        BeginInvokeOnMainThread(() => { EnableTab4BackButton(); });
                        BeginInvokeOnMainThread(() => { BackButtonClick(null); });
                        return;
                    }

                    // The client and root URI are read once. Every FolderExists and CreateFolder
                    // call for every file uses this same root.
                    IEWSClient clientRootFol = Client;
                    string strRootUri = string.Empty;
                    strRootUri = mailboxInfo.RootUri;
                    // strDestFilePath is restored from this copy at the start of each file, so a
                    // change made while one file is exported does not carry over to the next.
                    string strDestFilePathOrg = strDestFilePath;
                    foreach (string strSourceFile in inputOSTFilesList)
                    {
                        // The stop request is honoured only between files.
                        if (StopFlag)
                        {
                            break;
                        }

                        MboxrdStorageWriter mboxWriter = null;
                        FileStream fileStream = null;

                        // Each entry carries a one-digit mode in front of the path. For example
                        // "1/Users/a/Mail.pst" gives iFun 1 and strOstPath "/Users/a/Mail.pst".
                        // Only the first character is parsed, so the mode must be a single digit.
                        int iFun = int.Parse(strSourceFile.Substring(0, 1));
                        string strOstPath = strSourceFile.Remove(0, 1);
                        strDestFilePath = strDestFilePathOrg;

                        fi = fiRoot;
                        // Shown as "n/total" in the status line, e.g. "2/5" while the second of
                        // five files runs.
                        iFileCountForDispaly++;
                        folderNameList.Clear();
                        // The "in progress" entry is inserted at iFileCount and later overwritten
                        // with "Complete", "aborted" or "Failed" at the same index.
                        ExportedStatusList.Insert(iFileCount, "in progress");

                        // A file with zero selected folders gets no per-folder step, which also
                        // avoids dividing by zero below.
                        if (TotFolderCountList[iIOSTFileCount] == 0)
                        {
                            IntermediateProgressValue = 0;
                        }
                        else
                        {
                            // Splits this file's share of the bar over its folders, e.g. a share
                            // of 33 with 4 folders gives 8 per folder.
                            IntermediateProgressValue = ProgressValue / TotFolderCountList[iIOSTFileCount];
                        }

                        Tab4FilesCountStatusUpdateStr = iFileCountForDispaly.ToString();
                        Tab4FilesCountStatusUpdateStr += "/";
                        Tab4FilesCountStatusUpdateStr += inputOSTFilesList.Count.ToString();
                        Tab4FileStatusUpdateStr = strOstPath;
                        BeginInvokeOnMainThread(() => { Tab4FileStatusUpdate(); });

                        foreach (string strFol in inputListFin)
                        {
                            int index = strFol.IndexOf(":", StringComparison.CurrentCultureIgnoreCase);
                            string strNum = "";
                            if (index != -1)
                            {
                                strNum = strFol.Substring(0, index);
                            }
                            if (int.Parse(strNum) == iIOSTFileCount)
                            {
                                folderNameList.Add(strFol.Remove(0, index + 1));
                            }
                        }
                        FileInfo fileinfo = new FileInfo(strOstPath);
                        string strOstName = fileinfo.Name;
                        string strOstExtn = fileinfo.Extension;
                        // Cuts the extension off the file name, e.g. "Mail.pst" becomes "Mail". A
                        // name without an extension stays the same, because Extension is then
                        // empty.
                        strOstName = strOstName.Remove((strOstName.Length - strOstExtn.Length), strOstExtn.Length);
                        ExchangeFolderInfo eFolInfo = new ExchangeFolderInfo();
                        string todayDte = dates[15];
                        string strCurrRootFolderFile = "";
                        string strActualRootFolder = strDestFilePath;
                        // Mode 1 names the destination after the part of the source path below the
                        // root stored for this file in inputListFinRoot. Any other mode uses the
                        // bare file name.
                        if (iFun == 1)
                        {
                            if (iExportType == 11 || iExportType == 15)
                            {
                                string strInputListFinRoot = inputListFinRoot[iIOSTFileCount];
                                // When the stored root occurs in the path, the root and one more
                                // character (the separator) are cut out. With path
                                // "/Vol/Data/Box.pst" and root "/Vol/Data" this leaves "Box.pst".
                                // When the root is not found, the root string itself is used as
                                // the folder name.
                                int nindex = strOstPath.IndexOf(strInputListFinRoot, StringComparison.CurrentCultureIgnoreCase);
                                if(nindex != -1)
                                {
                                    strInputListFinRoot = strOstPath.Remove(nindex, strInputListFinRoot.Length + 1);
                                }
                                
                                string foldTop = dates[15];
                                // An empty remainder puts the mail straight into the dated
                                // "TalsaTix_" folder. Otherwise it goes into a subfolder under it,
                                // e.g. "TalsaTix_<date>/Box.pst".
                                if (strInputListFinRoot.Length > 0)
                                {
                                    strActualRootFolder = "TalsaTix_" + foldTop + "/" + strInputListFinRoot;
                                }
                                else
                                {
                                    strActualRootFolder = "TalsaTix_" + foldTop;
                                }
                                try
                                {
                                    // bDefaultFolder skips the dated "TalsaTix_" wrapper and
                                    // creates or reuses a folder named only after the source; the
                                    // existence check avoids a duplicate-folder error on rerun.
                                    if (!bDefaultFolder)
                                    {
                                        // RootFolderEWS is a field that FolderExists fills through
                                        // its out parameter when the folder is there. CreateFolder
                                        // sets it otherwise.
                                        if (!clientRootFol.FolderExists(strRootUri, strActualRootFolder, out RootFolderEWS))
                                        {
                                            RootFolderEWS = clientRootFol.CreateFolder(strRootUri, strActualRootFolder);
                                        }
                                    }
                                    else
                                    {
                                        if (!clientRootFol.FolderExists(strRootUri, strInputListFinRoot, out RootFolderEWS))
                                        {
                                            RootFolderEWS = clientRootFol.CreateFolder(strRootUri, strInputListFinRoot);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A folder that cannot be found or created is only logged. The
                                    // file is still opened and walked, with RootFolderEWS holding
                                    // whatever value it has at that point.
                                    string strE1 = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strE1 + " in VC.Thread020401");
                                }
                            }
                        }
                        else
                        {
                            if (iExportType == 11 || iExportType == 15)
                            {
                                // In mode 0 the destination folder is named after the file name
                                // without its extension, e.g. "Work.ost" gives
                                // "TalsaTix_<date>/Work".
                                strCurrRootFolderFile = strOstName;
                                // Mode 0 uses the same date entry as mode 1, so every file of one
                                // run lands under the same dated top folder.
                                string foldTop = dates[15];
                                if (strCurrRootFolderFile.Length > 0)
                                {
                                    strActualRootFolder = "TalsaTix_" + foldTop + "/" + strCurrRootFolderFile;
                                }
                                else
                                {
                                    strActualRootFolder = "TalsaTix_" + foldTop;
                                }
                                try
                                {
                                    if (!bDefaultFolder)
                                    {
                                        if (!clientRootFol.FolderExists(strRootUri, strActualRootFolder, out RootFolderEWS))
                                        {
                                            RootFolderEWS = clientRootFol.CreateFolder(strRootUri, strActualRootFolder);
                                        }
                                    }
                                    else
                                    {
                                        // With bDefaultFolder set, only the file name is used as
                                        // the folder name, so rerunning the same file reuses its
                                        // existing folder.
                                        if (!clientRootFol.FolderExists(strRootUri, strCurrRootFolderFile, out RootFolderEWS))
                                        {
                                            RootFolderEWS = clientRootFol.CreateFolder(strRootUri, strCurrRootFolderFile);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string strE1 = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + strE1 + " in VC.Thread020401");
                                }
                            }
                        }

                        try
                        {
                            PersonalStorage pstReader = null;
                            // Opens the source storage file. A file that cannot be opened throws
                            // into the catch below, and that file is marked Failed only if no
                            // count entry exists for it.
                            pstReader = PersonalStorage.FromFile(strOstPath, false);
                            FolderInfo fr = pstReader.RootFolder;
                            // The folder passed in is kept in folderInfo_WriteBkp before the walk.
                            folderInfo_WriteBkp = fi;
                            iTotMailConverted = 0;
                            iTotContactConverted = 0;
                            iTotCalendarConverted = 0;
                            // Zero entries for mail, contacts, calendar and other items are
                            // inserted at this file's index before the walk. The totals logged
                            // after the file are read back from these lists.
                            TotEmailCountList.Insert(iIOSTFileCount, iTotMailConverted);
                            TotContactCountList.Insert(iIOSTFileCount, iTotContactConverted);
                            TotCalendarCountList.Insert(iIOSTFileCount, iTotCalendarConverted);
                            TotOtherCountList.Insert(iIOSTFileCount,0);
                            // Per-file counters are reset here, so the "processed/total" log lines
                            // after the file describe only this file.
                            iCurFoldersCountInOST = 0;
                            iTotEmailInSourceFile = 0;
                            iTotContactInSourceFile = 0;
                            iTotCalendarInSourceFile = 0;
                            // Walks the whole storage tree from its root folder. It passes the
                            // selected folder names, the destination root path, the mode, the EWS
                            // client and the root URI so the folders can be written into the
                            // mailbox.
                            ReadFolderStructureEWS(iExportType, fr, pstReaderSaveEML, fi, strActualRootFolder, "", "", folderNameList, pstReader, iIOSTFileCount, iFun, eFolInfo, clientRootFol, strRootUri);
                            // The storage file is released before the next file is opened.
                            pstReader.Dispose();
                            try
                            {
                                // For export type 9 the calendar file still open from the last
                                // folder gets its closing END:VCALENDAR line once the file is
                                // done. strPrevPath is then cleared so the next file starts a new
                                // one.
                                if (iExportType == 9)
                                {
                                    if (strPrevPath.Length > 0 && System.IO.File.Exists(strPrevPath))
                                    {
                                        File.AppendAllText(strPrevPath, "END:VCALENDAR");
                                    }
                                    strPrevPath = "";
                                }
                            }
                            catch (Exception ex)
                            {
                                string strE1 = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strE1 + " in VC.Thread05");
                            }
                            // Progress counts whole files done, e.g. 33 per file after the second
                            // file gives 66.
                            FileProgress = ProgressValue * iFileCountForDispaly;

                        }
                        catch (Exception ex)
                        {
                            // An error in one file is logged and the loop moves on to the next
                            // file.
                            string strE1 = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strE1 + " in VC.Thread05001");
                        }

                        // The index is advanced even after a failure, so the folder list and root
                        // entry for the next file are still looked up at the right position.
                        iIOSTFileCount++;

                        if (StopFlag)
                        {
                            ExportedStatusList[iFileCount] = "aborted";
                        }
                        else
                        {
                            ExportedStatusList[iFileCount] = "Complete";
                        }
                        // When no count entry exists at iFileCount, zero entries are added to
                        // every count list and the file is marked "Failed". The log lines below
                        // therefore always find an entry to read.
                        if (TotEmailCountList.Count < (iFileCount + 1))
                        {
                            TotFilesCountList.Insert(iFileCount, 0);
                            TotExportedCountList.Insert(iFileCount, 0);
                            TotEmailCountList.Insert(iFileCount, 0);
                            TotContactCountList.Insert(iFileCount, 0);
                            TotCalendarCountList.Insert(iFileCount, 0);
                            TotOtherCountList.Insert(iFileCount, 0);
                            ExportedStatusList[iFileCount] = "Failed";
                        }

                        // Status, counts and progress bar are refreshed on the main thread after
                        // each file.
                        BeginInvokeOnMainThread(() => { HideFirstProgressBar(); });
                        BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                        BeginInvokeOnMainThread(() => { UpdateProgressBar(); });

                        Log.WriteLog("Total Folders Processed :" + iCurFoldersCountInOST.ToString() + "/" + TotFolderCountList[iFileCount].ToString());
                        Log.WriteLog("Total Messages Converted : " + TotEmailCountList[iFileCount].ToString() + "/" + iTotEmailInSourceFile.ToString());
                        Log.WriteLog("Total Contacts Converted : " + TotContactCountList[iFileCount].ToString() + "/" + iTotContactInSourceFile.ToString());
                        Log.WriteLog("Total Calendar entries Converted : " + TotCalendarCountList[iFileCount].ToString() + "/" + iTotCalendarInSourceFile.ToString());
                        Log.WriteLog("\n");
                        // Mailbox-type exports log the account address plus the destination
                        // folder, and file exports log the local path. In this method only types
                        // 11 and 15 reach this point.
                        if ((iExportType == 10) || (iExportType == 11) || (iExportType == 12) || (iExportType == 15) || (iExportType == 16))
                        {
                            Log.WriteLog("Destination Path :" + IMAPEmail + "/" + strActualRootFolder);
                        }
                        else
                        {
                            Log.WriteLog("Destination Path :" + strDestFilePath);
                        }
                        Log.WriteLog("\n");
                        iFileCount++;
                        // The separator is written only between files, not after the last one.
                        if (iFileCount < iTotFiles)
                        {
                            Log.WriteLog("----------------------------------------------");
                        }

                        try
                        {
                            // Per-file writers are closed and cleared when set, so none stays open
                            // into the next iteration.
                            if (fileStream != null)
                            {
                                fileStream.Close();
                                fileStream = null;
                            }

                            if (mboxWriter != null)
                            {
                                mboxWriter.Dispose();
                                mboxWriter = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            string strE1 = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strE1 + " in VC.Thread06");
                            // If closing the stream fails, the mbox writer is still disposed.
                            if (mboxWriter != null)
                            {
                                mboxWriter.Dispose();
                            }
                        }
                    }

                    // The temporary EML file at emlFilePath is removed once after all files, not
                    // per file.
                    if (File.Exists(emlFilePath))
                    {
                        File.Delete(emlFilePath);
                    }

                    if (imapClientMK != null)
                    {
                        try
                        {
                            // Disconnect(true) ends the MailKit IMAP session with a LOGOUT before
                            // the client is disposed and the field cleared.
                            imapClientMK.Disconnect(true);
                            imapClientMK.Dispose();
                            imapClientMK = null;
                        }
                        catch (Exception ex)
                        {
                            string strE1 = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + strE1 + " in VC.Thread0601");
                        }
                    }

                    if (pstReaderSaveEML != null)
                        pstReaderSaveEML.Dispose();

		    // The closing line tells apart a run stopped through StopFlag from one that went
		    // through every file.
		    if (StopFlag)
		    {
                        Log.WriteLog("Conversion aborted.");
		    }
                    else
	            {
                        Log.WriteLog("Conversion completed successfully");
		    }
                    Log.WriteLog("----------------------------------------------");

                    string strTempPath = Path.GetTempPath();
                    // The temp path gets a trailing slash when it lacks one, e.g. "/tmp" becomes
                    // "/tmp/", before "PDS_WizardTemp" is added.
                    if ((strTempPath.Substring(strTempPath.Length - 1, 1) != "/"))
                    {
                        strTempPath = strTempPath + "/";
                    }
                    try
                    {
                        strTempPath = strTempPath + "PDS_WizardTemp";
                        if (Directory.Exists(strTempPath))
                        {
                            // Every file in the folder and its subfolders is deleted. The
                            // directories themselves are left in place.
                            foreach (string file in Directory.EnumerateFiles(strTempPath, "*.*", SearchOption.AllDirectories))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string strE1 = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strE1 + " in VC.Thread08");
                    }
                    // Completion is queued to the UI once the final log lines are written and
                    // the temporary files deleted, so the next Export starts after the clean-up.
                    BeginInvokeOnMainThread(() => { OnExportComplete(); });
                }
                catch (Exception ex)
                {
                    // A failure anywhere after the header, login included, queues the error
                    // completion before the exception is logged.
                    BeginInvokeOnMainThread(() => { OnExportCompleteInCaseOfError(); });
                    
                    string strE1 = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strE1 + " in VC.Thread09");
                }
            }
            catch (Exception ex)
            {
                // Last fallback for exceptions outside the inner try. It hides the first progress
                // bar and runs the normal completion.
                BeginInvokeOnMainThread(() => { HideFirstProgressBar(); });
                BeginInvokeOnMainThread(() => { OnExportComplete(); });
                string strE1 = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strE1 + " in VC.Thread10");
            }
        }

        /// <summary>
        /// Shows a blocking critical alert with a fixed ErrorFolderNotFound message. RunModal
        /// returns only after the user closes it.
        /// </summary>
        public void CreatFolderFailedAlert()
        {
            var alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Critical;
            alert.InformativeText = "Create folder failed. Error code: ErrorFolderNotFound";
            alert.MessageText = "Failed";
            alert.Icon = NSImage.ImageNamed(NSImageName.Info);
            alert.RunModal();
        }

        /// <summary>
        /// Writes one CSV record for a message through csvWriter, in this order: delivery time,
        /// subject, three body columns, sender, To, Cc and the attachment name list. When the list
        /// is not empty, the folder path follows it. Each attachment is also saved into
        /// strFolderPath. Every field has its own try, and a failed field is written as a single
        /// space so the following columns stay in place. NextRecord always ends the row. The return
        /// value is always string.Empty, and mailMessageObj is not read.
        /// </summary>
        public string GetCSVStringFromEmail(MapiMessage mapiMessageObj, MailMessage mailMessageObj, string strFolderPath)
        {
            string strResult = string.Empty;
            try
            {
                try
                {
                    // If the delivery time cannot be read, the column holds a space.
                    csvWriter.WriteField(mapiMessageObj.DeliveryTime.ToString());
                }
                catch
                {
                    csvWriter.WriteField(" ");
                }
                try
                {
                    csvWriter.WriteField(mapiMessageObj.Subject);
                }
                catch
                {
                    csvWriter.WriteField(" ");
                }
                try
                {
                    // The body is split into pieces of at most 31000 characters across exactly
                    // three columns. A 70000-character body gives 31000, 31000 and 8000. A
                    // 40000-character body gives 31000, 9000 and one blank. A 500-character body
                    // gives the body and two blanks. Anything past 93000 characters is dropped.
                    string strBody = mapiMessageObj.Body;
                    string strTmpToLong = strBody;

                    int lenOfBody = strBody.Length;
                    int iTotCharCol = 0;
                    if (lenOfBody > 31000)
                    {
                        while (lenOfBody > 31000)
                        {
                            // After three pieces the loop stops even though text is left, so a
                            // body longer than 124000 characters also ends at three columns.
                            if (iTotCharCol > 2)
                            {
                                break;
                            }
                            string strTmp1 = strTmpToLong.Substring(0, 31000);
                            csvWriter.WriteField(strTmp1);
                            iTotCharCol++;
                            // strBody is replaced by the remainder at the end of each pass, so
                            // this Remove always cuts the next 31000 characters.
                            strTmpToLong = strBody.Remove(0, 31000);
                            lenOfBody = strTmpToLong.Length;
                            strBody = strTmpToLong;
                        }

                        // Whatever is left after the loop becomes the last piece, written only if
                        // fewer than three columns have been used.
                        strBody = strTmpToLong;
                        if (iTotCharCol < 3)
                        {
                            csvWriter.WriteField(strBody);
                            iTotCharCol++;
                        }
                    }
                    else
                    {
                        csvWriter.WriteField(strBody);
                        iTotCharCol++;
                    }

                    // Pads to three body columns, so every record keeps the same column positions
                    // after the body.
                    if (iTotCharCol == 1)
                    {
                        csvWriter.WriteField(" ");
                        csvWriter.WriteField(" ");
                    }
                    if (iTotCharCol == 2)
                    {
                        csvWriter.WriteField(" ");
                    }
                }
                catch {
                    // A body that cannot be read still takes its three columns.
                    csvWriter.WriteField(" ");
                    csvWriter.WriteField(" ");
                    csvWriter.WriteField(" ");
                }
                try
                {
                    string strSenderEmail = mapiMessageObj.SenderEmailAddress;
                    // Quotes are removed and commas turned into semicolons, so "A, B" is written
                    // as "A; B".
                    strSenderEmail = strSenderEmail.Replace("\"", "");
                    strSenderEmail = strSenderEmail.Replace(",", ";");
                    csvWriter.WriteField(strSenderEmail);
                }
                catch { 
                    csvWriter.WriteField(" "); 
                }
                try
                {
                    string strDisplayTo = mapiMessageObj.DisplayTo;
                    strDisplayTo = strDisplayTo.Replace("\"", "");
                    strDisplayTo = strDisplayTo.Replace(",", ";");
                    csvWriter.WriteField(strDisplayTo);
                }
                catch { 
                    csvWriter.WriteField(" "); 
                }
                try
                {
                    string strDisplayCC = mapiMessageObj.DisplayCc;
                    strDisplayCC = strDisplayCC.Replace("\"", "");
                    strDisplayCC = strDisplayCC.Replace(",", ";");
                    csvWriter.WriteField(strDisplayCC);
                }
                catch { 
                    csvWriter.WriteField(" "); 
                }

                string strAttachList = string.Empty;
                try
                {
                    // An attachment's name is taken from LongFileName, then DisplayName, then
                    // FileName, using the first that is not null. An attachment with none of them,
                    // or with an empty name, is neither listed nor saved.
                    foreach (MapiAttachment attch in mapiMessageObj.Attachments)
                    {
                        string strTempName = string.Empty;
                        if (attch.LongFileName != null)
                        {
                            strTempName = attch.LongFileName;
                        }
                        else if (attch.DisplayName != null)
                        {
                            strTempName = attch.DisplayName;
                        }
                        else if (attch.FileName != null)
                        {
                            strTempName = attch.FileName;
                        }

                        if (strTempName.Length > 0)
                        {
                            // The list keeps the name as stored in the message, each followed by
                            // "; ". Only the copy used for the file name is changed below.
                            strAttachList += strTempName;
                            strAttachList += "; ";
                            strTempName.Trim();
                            // Characters not allowed in file names, plus tab and newline, become
                            // underscores, e.g. "a:b?.txt" is saved as "a_b_.txt".
                            strTempName = strTempName.Replace(':', '_');
                            strTempName = strTempName.Replace('*', '_');
                            strTempName = strTempName.Replace('?', '_');
                            strTempName = strTempName.Replace('>', '_');
                            strTempName = strTempName.Replace('<', '_');
                            strTempName = strTempName.Replace('|', '_');
                            strTempName = strTempName.Replace('"', '_');
                            strTempName = strTempName.Replace('\\', '_');
                            strTempName = strTempName.Replace('/', '_');
                            strTempName = strTempName.Replace('\t', '_');
                            strTempName = strTempName.Replace('\n', '_');
                            try
                            {
                                string attSavePath = strFolderPath + "/" + strTempName;
                                // Failing to save one attachment is logged and the loop goes on
                                // with the next one, and the name stays in the list.
                                attch.Save(attSavePath);
                            }
                            catch (Exception ex)
                            {
                                string strE1 = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + strE1 + " in ThreadRunFunc60 func");
                            }
                        }
                    }

                    // The list is written even when empty, so this column is always present.
                    csvWriter.WriteField(strAttachList);
                }
                catch (Exception ex)
                {
                    csvWriter.WriteField(" ");
                    string strE1 = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strE1 + " in ThreadRunFunc61 func");
                }

                try
                {
                    // The folder path column is written only when at least one attachment was
                    // listed, so rows without attachments have one column fewer.
                    if (strAttachList.Length > 0)
                    {
                        csvWriter.WriteField(strFolderPath);
                    }

                }
                catch (Exception ex)
                {
                    string strE1 = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + strE1 + " in ThreadRunFunc62 func");
                }
            }
            catch (Exception ex)
            {
                string strE1 = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strE1 + " in ThreadRunFunc63 func");
            }

            // Called outside every try, so a row is closed even when all its fields failed.
            csvWriter.NextRecord();

            return strResult;
        }

        /// <summary>
        /// Builds a file name from the sanitized subject and sender and the delivery time, in the
        /// layout chosen by SelectedNamingCon (0 to 9). Any other value returns an empty string. A
        /// part that cannot be read stays empty instead of failing the whole name, and iFileNo is
        /// used only by layout 9.
        /// </summary>
        public string GetSavingName(MapiMessage mapiMessage, MailMessage mailMessages, int iFileNo)
        {
            string result = string.Empty, subject = string.Empty, from = string.Empty;
            string day = string.Empty, month = string.Empty, year = string.Empty, hour = string.Empty, min = string.Empty, sec = string.Empty;

            try
            {
                // A null subject throws into the catch below and leaves subject empty.
                if (mailMessages.Subject.ToString().Length > 0)
                {
                    subject = mailMessages.Subject.ToString();
                    subject = subject.Trim();
                    // The same characters as in attachment names become underscores, e.g. "Re:
                    // Plan" gives "Re_ Plan".
                    subject = subject.Replace(':', '_');
                    subject = subject.Replace('*', '_');
                    subject = subject.Replace('?', '_');
                    subject = subject.Replace('>', '_');
                    subject = subject.Replace('<', '_');
                    subject = subject.Replace('|', '_');
                    subject = subject.Replace('"', '_');
                    subject = subject.Replace('\\', '_');
                    subject = subject.Replace('/', '_');
                    subject = subject.Replace('\t', '_');
                    subject = subject.Replace('\n', '_');
                }
            }
            catch (Exception ex1)
            {
                string strE1 = string.Format("{0} exception caught", ex1);
                Log.WriteErrorLog(" " + strE1 + " in GetSavingName01 func");
            }

            try
            {
                if (mailMessages.From.ToString().Length > 0)
                {
                    from = mailMessages.From.ToString();
                    from = from.Trim();
                    from = from.Replace(':', '_');
                    from = from.Replace('*', '_');
                    from = from.Replace('?', '_');
                    from = from.Replace('>', '_');
                    from = from.Replace('<', '_');
                    from = from.Replace('|', '_');
                    from = from.Replace('"', '_');
                    from = from.Replace('\\', '_');
                    from = from.Replace('/', '_');
                    from = from.Replace('\t', '_');
                    from = from.Replace('\n', '_');
                }
            }
            catch (Exception ex1)
            {
                string strE1 = string.Format("{0} exception caught", ex1);
                Log.WriteErrorLog(" " + strE1 + " in GetSavingName02 func");
            }

            try
            {
                // Each time part is zero-padded to two digits, e.g. day 5 becomes "05" and hour 9
                // becomes "09".
                day = mapiMessage.DeliveryTime.Day.ToString();
                if (day.Length == 1)
                {
                    day = day.Insert(0, "0");
                }

                month = mapiMessage.DeliveryTime.Month.ToString();
                if (month.Length == 1)
                {
                    month = month.Insert(0, "0");
                }

                // The year is padded to four digits, e.g. 987 becomes "0987".
                year = mapiMessage.DeliveryTime.Year.ToString();
                if (year.Length == 1)
                {
                    year = year.Insert(0, "000");
                }
                else if (year.Length == 2)
                {
                    year = year.Insert(0, "00");
                }
                else if (year.Length == 3)
                {
                    year = year.Insert(0, "0");
                }

                hour = mapiMessage.DeliveryTime.Hour.ToString();
                if (hour.Length == 1)
                {
                    hour = hour.Insert(0, "0");
                }

                min = mapiMessage.DeliveryTime.Minute.ToString();
                if (min.Length == 1)
                {
                    min = min.Insert(0, "0");
                }

                sec = mapiMessage.DeliveryTime.Second.ToString();
                if (sec.Length == 1)
                {
                    sec = sec.Insert(0, "0");
                }
            }
            catch (Exception ex)
            {
                string strE1 = string.Format("{0} exception caught", ex);

                // The fallback takes the parts from the MailMessage date without zero-padding, so
                // day 5 stays "5" in this path.
                day = mailMessages.Date.Day.ToString();
                month = mailMessages.Date.Month.ToString();
                year = mailMessages.Date.Year.ToString();
                hour = mailMessages.Date.Hour.ToString();
                min = mailMessages.Date.Minute.ToString();
                sec = mailMessages.Date.Second.ToString();

                Log.WriteErrorLog(" " + strE1 + " in GetSavingName03 func");
            }

            if (SelectedNamingCon == 0)
            {
                // Layout 0: subject and day-month-year, e.g. "Re_ Plan_05-03-<year>".
                result = subject + "_" + day + "-" + month + "-" + year;
            }
            else if (SelectedNamingCon == 1)
            {
                result = from + "_" + subject + "_" + year + "-" + month + "-" + day;
            }
            else if (SelectedNamingCon == 2)
            {
                result = from + "_" + subject + "_" + day + "-" + month + "-" + year;
            }
            else if (SelectedNamingCon == 3)
            {
                result = day + "-" + month + "-" + year + "_" + from + "_" + subject;
            }
            else if (SelectedNamingCon == 4)
            {
                // Layout 4 is the only one with a space, between the date and the "hh_mm_ss" time.
                result = year + "-" + month + "-" + day + " " + hour + "_" + min + "_" + sec + "_" + from + "_" + subject;
            }
            else if (SelectedNamingCon == 5)
            {
                // Layouts 5 and 6 join hour and minute with no separator, e.g. hour 9 and minute 7
                // give "0907".
                result = year + "-" + month + "-" + day + "-" + hour + min;
            }
            else if (SelectedNamingCon == 6)
            {
                result = from + "_" + year + "-" + month + "-" + day + "-" + hour + min;
            }
            else if (SelectedNamingCon == 7)
            {
                result = month + "-" + day + "-" + year + "_" + subject + "_" + from;
            }
            else if (SelectedNamingCon == 8)
            {
                result = year + "-" + month + "-" + day + "_" + from + "_" + subject;
            }
            else if (SelectedNamingCon == 9)
            {
                // Layout 9 uses only the running number passed in, e.g. 12 gives "12".
                result = iFileNo.ToString();
            }

            return result;
        }


        /// <summary>
        /// Creates or truncates the named file in CONFIGFILEPATH, making the directory first if
        /// needed. It then writes one encrypted header line, so any entries already in a file of
        /// that name are lost.
        /// </summary>
        public void CreateConfigFile(string strFileName)
        {
            try
            {
                if (!Directory.Exists(CONFIGFILEPATH))
                {
                    Directory.CreateDirectory(CONFIGFILEPATH);
                }

                // FileMode.Create replaces an existing file with an empty one.
                FileStream fsConfigFile = new FileStream((CONFIGFILEPATH + "/" + strFileName), FileMode.Create, FileAccess.ReadWrite);
                StreamWriter swWrite = new StreamWriter(fsConfigFile);
                string strData = Security.Encrypt(Constants.PRODUCTNAMEDIR + " config File", Constants.SECURITY_KEY);
                swWrite.WriteLine(strData);
                swWrite.Close();
                fsConfigFile.Close();
            }
            catch (Exception ex)
            {
                string strE1 = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strE1 + " in CreateConfigFile func");
            }
        }

        /// <summary>
        /// Appends one encrypted line to the file at CONFIGFILENAMEWITHPATH. The target path is
        /// fixed and does not come from a parameter. Errors are only logged.
        /// </summary>
        public void AddEntryInToConfigFile(string strData)
        {
            try
            {
                FileStream fsConfigFile = new FileStream(CONFIGFILENAMEWITHPATH, FileMode.Append, FileAccess.Write);
                StreamWriter swWrite = new StreamWriter(fsConfigFile);
                string strEncData = Security.Encrypt(strData, Constants.SECURITY_KEY);
                swWrite.WriteLine(strEncData);
                swWrite.Close();
                fsConfigFile.Close();
            }
            catch (Exception ex)
            {
                string strE1 = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strE1 + " in AddEntryInToConfigFile func");
            }
        }

        /// <summary>
        /// Looks up an entry by prefix in the named config file under CONFIGFILEPATH. It returns
        /// the text after the prefix for the first decrypted line that contains it, "" when no line
        /// matches, and "1" when the file is missing or reading fails.
        /// </summary>
        public string ReadEntryFromConfigFile(string strFileName, string strDataToRead)
        {
            string strLineData = "";
            try
            {

                string strLine;
                string strFileNameActual = (CONFIGFILEPATH + "/" + strFileName);
                if (!File.Exists(strFileNameActual))
                {
                    return "1";
                }

                StreamReader fsRead = new StreamReader(new FileStream(strFileNameActual, FileMode.Open, FileAccess.Read));
                while ((strLine = fsRead.ReadLine()) != null)
                {
                    // Each line is decrypted on its own, so the entries are independent and can
                    // come in any order.
                    string strTemp = Security.Decrypt(strLine, Constants.ENC_DEC_KEY);
                    if (strTemp.Contains(strDataToRead))
                    {
                        // Skips as many characters as the key has, which yields the value when the
                        // key starts the line, e.g. "PType:2" gives "2".
                        strLineData = strTemp.Substring(strDataToRead.Length);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string strE1 = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strE1 + " in RConfig");
                // A read or decrypt failure shows a modal warning on the calling thread and then
                // returns "1", the same value as a missing file.
                var alert = new NSAlert();
                alert.AlertStyle = NSAlertStyle.Warning;
                alert.MessageText = "ErrorCode008: Error in reading product config file. ";
                alert.Icon = NSImage.ImageNamed(NSImageName.Info);
                alert.RunModal();
                strLineData = "1";
            }
            return strLineData;
        }
        /// <summary>
        /// Returns the product type from the "PType:" entry of the main config file. It returns 1
        /// or 2 for those values, 0 when no such entry has either value, 3 after warning about a
        /// missing file, and 1 on any exception.
        /// </summary>
        public int CheckProductType()
        {
            int iRes = 0;
            try
            {
                // A missing config file shows a warning and re-shows and enables the ActLic button
                // so the product can be activated again.
                if (!File.Exists(CONFIGFILENAMEWITHPATH))
                {
                    var alert = new NSAlert();
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.MessageText = "Product config file is missing. You have to re-activate your product.";
                    alert.Icon = NSImage.ImageNamed(NSImageName.Info);
                    alert.RunModal();

                    ActLic.Hidden = false;
                    ActLic.Enabled = true;
                    return 3;
                }

                StreamReader fsRead = new StreamReader(new FileStream(CONFIGFILENAMEWITHPATH, FileMode.Open, FileAccess.Read));
                string strLine;
                while ((strLine = fsRead.ReadLine()) != null)
                {
                    string strTemp = Security.Decrypt(strLine, Constants.SECURITY_KEY);
                    // Lines without "PType:", and PType values other than "1" and "2", are skipped
                    // and the scan goes on.
                    if (strTemp.Contains("PType:"))
                    {
                        // Six is the length of "PType:", so "PType:2" yields "2".
                        string str1 = strTemp.Substring(6);

                        if (str1 == "1")
                        {
                            iRes = 1;
                            break;
                        }
                        else if (str1 == "2")
                        {
                            iRes = 2;
                            break;
                        }
                    }
                }

                return iRes;
            }
            catch (Exception ex)
            {
                string strE1 = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strE1 + " in CheckProductType func");
                // Any failure while reading falls back to type 1.
                return 1;
            }

        }

        /// <summary>
        /// Wires up the modal dialogs before they are shown. Both dialogs get this controller as
        /// their Presentor, and the license dialog also gets a handler that updates this window
        /// once it signals HideActButton.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            switch (segue.Identifier)
            {
                case "LicModalSegue":
                    {
                        var licdlg = segue.DestinationController as ActivateLicDlg;
                        // Runs when the license dialog raises HideActButton. It hides the button
                        // and then rereads "PType:" from the config file to set the title, the
                        // button state and the export menu.
                        licdlg.HideActButton += new EventHandler((s, e) =>
                        {
                            ActLic.Hidden = true;
                            strProductType = ReadEntryFromConfigFile(Constants.CONFIGFILE, "PType:");
                            // Type "2" removes ten export targets from PopupExportType and selects
                            // the first remaining item, so the current selection is always a
                            // listed one.
                            if (strProductType == "2")
                            {
                                ActLic.Enabled = false;
                                ActLic.Hidden = true;
                                SetWindowTitle(Constants.STANDARD_PRODUCTNAME);
                                //------------------------Remove non-standard format from popup------  --------------------
                                PopupExportType.RemoveItem("Gmail");
                                PopupExportType.RemoveItem("Outlook.com");
                                PopupExportType.RemoveItem("Yahoo");
                                PopupExportType.RemoveItem("PDF");
                                PopupExportType.RemoveItem("Thunderbird");
                                PopupExportType.RemoveItem("Office 365");
                                PopupExportType.RemoveItem("IMAP");
                                PopupExportType.RemoveItem("DOC");
                                PopupExportType.RemoveItem("TXT");
                                PopupExportType.RemoveItem("OLM");
                                //------------------------Remove non-standard format ------------------
                                PopupExportType.SelectItem(0);
                                
                            }
                            else if (strProductType == "3")
                            {
                                ActLic.Enabled = false;
                                ActLic.Hidden = true;
                                SetWindowTitle(Constants.PRO_PRODUCTNAME);
                            }
                            else
                            {
                                // Any other value, including "1" from a missing or unreadable
                                // file, re-enables activation and shows the demo title.
                                ActLic.Enabled = true;
                                ActLic.Hidden = false;
                                SetWindowTitle(Constants.PRODUCTNAMEDEMO);
                            }
                        });
                        licdlg.Presentor = this;
                        break;
                    }
                case "AbtModalSegue":
                    {
                        // The About dialog only needs its Presentor set.
                        var aboutdlg = segue.DestinationController as AboutUsDlg;
                        aboutdlg.Presentor = this;
                        break;
                    }
            }
        }
    }
}
