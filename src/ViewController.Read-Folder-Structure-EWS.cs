/*
 * Walks one folder of a personal storage file and then all of its subfolders, copying selected
 * mail to an Exchange mailbox through EWS. Each call filters the folder by container class and
 * saving type, updates shared progress fields and main-thread status views, and for saving types
 * 11 and 15 finds or creates a matching Exchange folder. When the folder's tree path exactly
 * matches a selected path, its items are read in pages of 50, optionally unwrapped from an
 * attached .eml, filtered, and appended through Client. Every folder-level failure is logged with
 * an RFS code rather than thrown. The method then recurses into subfolders, passing along the
 * extended paths and the Exchange folder it resolved.
 */
using System;
using System.Collections.Generic;
using Aspose.Email.Storage.Pst;
using System.IO;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Exchange;
using Foundation;
using AppKit;
using Aspose.Email.Mapi;
using Aspose.Email;
using Aspose.Email.Storage.Mbox;

namespace MacMBoxExport {
    public partial class ViewController : NSViewController {
		/// <summary>
		/// strTreePath is matched against ListSelectedPath, and folderPath builds the Exchange
		/// folder path; both arrive from the parent already extended, and each call adds its own
		/// segment. Items are extracted through pst, and the recursive calls pass pst in both
		/// storage positions.
		/// </summary>
		public void ReadFolderStructureEWS(int iSavingType, FolderInfo folderInfo, PersonalStorage pst1, FolderInfo folderInfo_Write, string folderPath, string strTreePath, string strCurrentFolder, List<string> ListSelectedPath, PersonalStorage pst, int fileIndex, int iFileFlag, ExchangeFolderInfo exchangeFolderInfo, IEWSClient eWSClient, string rootUri){
            try {
                // Contact folders go on only for saving types 8, 7, 0 or 19, and calendar folders
                // only for 9, 7, 0 or 19; any other container class always goes on. Returning here
                // skips the whole subtree as well as this folder's items.
                if (folderInfo.ContainerClass == "IPF.Contact") { //only Contact is selected, not mails
                    if (iSavingType != 8 && iSavingType != 7 && iSavingType != 0 && iSavingType != 19) {
                        return;
                    }
                } else if (folderInfo.ContainerClass == "IPF.Appointment") { //checks whether it is Calendar is to be exported or not
                    if (iSavingType != 9 && iSavingType != 7 && iSavingType != 0 && iSavingType != 19) {
                        return;
                    }
                }
                string strLocalSubFolder = string.Empty;
                int iCountContactConverted = 0;
                int iCountMailConverted = 0;
                int iCountCalendarConverted = 0;
                int iMailConvertUptoNow = 0;
                string strReadFolderIn = string.Empty;
                MboxrdStorageWriter wr = null;
                MboxrdStorageWriter wr_temp = null;
                FileStream fileStreamWrite = null;
                string strDisplayName = "";
                bool bResult = true;

                // get folder name
                try {
                    // An empty display name is replaced by "Root" so it still adds a visible
                    // segment to the paths. If reading the name throws, the folder and its subtree
                    // are skipped.
                    strDisplayName = folderInfo.DisplayName;
                    if (strDisplayName.Length == 0) {
                        strDisplayName = "Root";
                    }
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " RFS.001");
                    return;
                }

                try {
                    // Both calls are queued on the main thread, because AppKit views must be
                    // updated there; this method does not wait for them to run.
                    BeginInvokeOnMainThread(() => {
                        HideFirstProgressBar();
                    });

                    BeginInvokeOnMainThread(() => {
                        UpdateExportStatus();
                    });
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " RFS.002");
                }

                try {
                    // The segments are joined with '/': an empty value plus "Inbox" gives "Inbox",
                    // and a child then gets "Inbox/Sub". Changes stay local to this call, and
                    // children receive the extended value.
                    if (strCurrentFolder.Length > 0) {
                        strCurrentFolder += '/';
                    }
                    strCurrentFolder += strDisplayName;

                    string strTem = strDisplayName;
                    // Only a top-level call can arrive with an empty tree path. Recursive calls
                    // pass the parent path plus "/" plus the child name, for example "Root/Inbox".
                    if (strTreePath.Length <= 0) {
                        strTreePath = strTem;
                    }
                    Tab4FolderStatusUpdateStr = strTreePath;
                    // The shared folder counter rises once for each folder that gets past the
                    // class filter, which gives a status such as "3/12" against
                    // TotFolderCountList[fileIndex]. A failure here, such as a bad index, is only
                    // logged.
                    iCurFoldersCountInOST++;
                    Tab4FolderCountStatusUpdateStr = iCurFoldersCountInOST.ToString() + "/" + TotFolderCountList[fileIndex].ToString();
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " RFS.003");
                }

                iMailConvertUptoNow = 0;
                iCountCalendarConverted = 0;
                iCountMailConverted = 0;
                iCountContactConverted = 0;

                try {
                    BeginInvokeOnMainThread(() => {
                        Tab4FolderStatusUpdate();
                    });

                    // A folder whose name contains "sync issues", in any case, gets no log entry
                    // here, no item-level copy, and no summary below.
                    if (!folderInfo.DisplayName.ToLower().Contains("sync issues")) {// skip sync issues
                        Log.WriteLog("Folder: " + strTreePath);
                    }

                    BeginInvokeOnMainThread(() => {
                        HideFirstProgressBar();
                    });
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " RFS.004");
                }

                bool bFolderSelected = false;
                try {
                    // This is a case-insensitive substring test. Ancestors of a selected path also
                    // count, so selecting "Root/Inbox/Work" makes "Root" and "Root/Inbox"
                    // selected, and their Exchange folders get created. If the test throws, the
                    // folder is treated as selected.
                    for (int iTemp = 0; iTemp < ListSelectedPath.Count; iTemp++) {
                        bFolderSelected = ListSelectedPath[iTemp].ToLower().Contains(strTreePath.ToLower());
                        if (bFolderSelected) {
                            break;
                        }
                    }
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " RFS.005");
                    bFolderSelected = true;
                }

                try {
                    string strTem = strDisplayName;

                    // folderPath gets one segment per level, so "" becomes "/Root" and then
                    // "/Root/Inbox" for a child. The server folder is touched only for selected
                    // folders with saving type 11 or 15.
                    folderPath += '/' + strTem;

                    if (bFolderSelected) {
                        if (iSavingType == 11 || iSavingType == 15) {
                            int index = -1;
                            // Each Replace halves runs of spaces, and the loop repeats until none
                            // are left: four spaces become two, then one.
                            index = folderPath.IndexOf("  "); // two consecutive spaces
                            while (index != -1) {
                                folderPath = folderPath.Replace("  ", " ");
                                index = folderPath.IndexOf("  "); // two consecutive spaces
                            }

                            // When bDefaultFolder is false, the full folderPath is looked up under
                            // rootUri and created if it is missing. When it is true, only this
                            // folder's own name is used, directly under rootUri, which flattens
                            // the tree. The resulting exchangeFolderInfo is where this folder's
                            // items go, and children inherit it; unselected folders keep the
                            // parent's value. A failure here skips the items and the subtree.
                            if (!bDefaultFolder) {
                                if (!eWSClient.FolderExists(rootUri, folderPath, out exchangeFolderInfo)) {
                                    exchangeFolderInfo = eWSClient.CreateFolder(folderPath); //EWS create folder;
                                }
                            } else {
                                if (!eWSClient.FolderExists(rootUri, strTem, out exchangeFolderInfo)) {
                                    exchangeFolderInfo = eWSClient.CreateFolder(rootUri, strTem); //EWS create folder;
                                }
                            }
                        }
                    }
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " RFS.008");
                    return;
                }

                // folder selected
                bool bFolderSelected_ItemLvl = false;
                try {
                    // Item-level copying needs exact case-insensitive equality, unlike the
                    // substring test above. Ancestors of a selected path therefore get folders
                    // created but none of their items copied.
                    for (int iTemp = 0; iTemp < ListSelectedPath.Count; iTemp++) {
                        if (ListSelectedPath[iTemp].ToLower() == strTreePath.ToLower()) {
                            if (folderInfo.DisplayName.ToLower().Contains("sync issues")) {
                                break;// skip sync issues, skip items level converting
                            }
                            bFolderSelected_ItemLvl = true;
                            break;
                        }
                    }
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " RFS.009");
                    bFolderSelected_ItemLvl = false;
                }

                // The source totals grow by the folder's full ContentCount before any filtering,
                // so they count items examined, not items copied.
                if (folderInfo.ContentCount > 0 & bFolderSelected_ItemLvl) { // folder selection the messages converting
                    int iContentCount = folderInfo.ContentCount;
                    if (folderInfo.ContainerClass == "IPF.Contact") {
                        iTotContactInSourceFile += iContentCount;
                    } else if (folderInfo.ContainerClass == "IPF.Appointment") {
                        iTotCalendarInSourceFile += iContentCount;
                    } else {
                        iTotEmailInSourceFile += iContentCount;
                    }
                    int i = 0;
                    int j = 0;
                    // Each folder that reaches item level gets its own strIMAPFolder name, the
                    // root plus "_" plus a running count, for example root_0 and then root_1.
                    strIMAPFolder = strIMAPFolderRoot + "_" + iIMAPFolderCount.ToString();
                    iIMAPFolderCount++;
                    // Pages start at offsets i = 0, 50, 100 and so on. A folder of 120 items is
                    // read as three pages, and i moves on by 50 whatever the page returned.
                    while (i < iContentCount) {
                        if (StopFlag) {
                            break;
                        }
                        // When strProductType is "1", copying in this folder stops once any
                        // per-folder counter reaches 25. These counters are locals, so the limit
                        // starts again in each folder.
                        if (strProductType == "1") {
                            if (iCountMailConverted >= 25) {
                                break;
                            }
                            // Contacts
                            if (iCountContactConverted >= 25) {
                                break;
                            }
                            // Calendars
                            if (iCountCalendarConverted >= 25) {
                                break;
                            }
                        }
                        MessageInfoCollection messageInfoCollection = null;
                        try {
                            try {
                                // messageInfoCollection is assigned only when GetContents
                                // succeeds, so a failure always leaves it null and ends paging for
                                // this folder.
                                messageInfoCollection = folderInfo.GetContents(i, 50);
                            } catch(Exception error) {
                                string str000 = string.Format("{0} exception caught", error);
                                Log.WriteErrorLog(" " + str000 + " RFS.011");
                                if (messageInfoCollection == null)
                                    break;
                            }
                            // SkipFile is cleared at the start of each page. Once it becomes true,
                            // the rest of that page is abandoned, and the next page starts again
                            // with it cleared.
                            SkipFile = false;
                            foreach (MessageInfo messageInfo in messageInfoCollection) {
                                try {
                                    if (StopFlag) {
                                        break;
                                    }
                                    if (SkipFile) { //skip msg or whole file
                                        break;
                                    }
                                    if (strProductType == "1") {
                                        if (iCountMailConverted >= 25) {
                                            break;
                                        }
                                        // Contacts
                                        if (iCountContactConverted >= 25) {
                                            break;
                                        }
                                        // Calendars
                                        if (iCountCalendarConverted >= 25) {
                                            break;
                                        }
                                    }
                                    // j counts every message reached on this folder's pages,
                                    // including ones filtered out or failed later, and feeds the
                                    // "j/total" item status.
                                    j++; // increase mails in folder counter
                                    MapiMessage mapiMessage = null;
                                    MailMessage message = null;
                                    try {
                                        // The extracted message is saved to a memory stream and
                                        // loaded back as a MailMessage. That form is what the
                                        // filters, the unwrapping and the append below work on.
                                        mapiMessage = pst.ExtractMessage(messageInfo);
                                        MemoryStream memoryStreamEml = new MemoryStream();
                                        mapiMessage.Save(memoryStreamEml);
                                        memoryStreamEml.Position = 0;
                                        message = MailMessage.Load(memoryStreamEml);
                                        // With T31C7 set, messages that have attachments are
                                        // skipped; with T31C8 set, messages without any are
                                        // skipped; with both set, every message is skipped. These
                                        // continue statements also skip the item progress update
                                        // further down.
                                        if (T31C7 && mapiMessage.Attachments.Count > 0){//skip all mails with attachments
                                            continue;
                                        }
                                        if (T31C8 && mapiMessage.Attachments.Count <= 0){//skip all mails without attachments
                                            continue;
                                        }
                                        int iCount = 0;
                                        // iCount is used as a flag: it becomes 1 when any
                                        // attachment has the MIME tag message/rfc822, which
                                        // triggers the unwrapping below.
                                        foreach (MapiAttachment mapiAttachment in mapiMessage.Attachments) {
                                            if (mapiAttachment.MimeTag.ToLower() == "message/rfc822") {
                                                iCount = 1;
                                                break;
                                            }
                                        }
                                        if (iCount == 1) {
                                            // The temp path is given a trailing "/", and a fixed
                                            // subfolder under it is created or has its files
                                            // emptied before use. If this fails, it is logged and
                                            // unwrapping is still attempted.
                                            string tempPath = System.IO.Path.GetTempPath();
                                            try{
                                                if (tempPath.Substring(tempPath.Length - 1, 1) != "/"){
                                                    tempPath += "/";
                                                }
                                                tempPath += "TalsaTix/eml";
                                                if(!Directory.Exists(tempPath)){
                                                    Directory.CreateDirectory(tempPath);
                                                }else{
                                                    foreach(string strFilePath in Directory.EnumerateFiles(tempPath,"*.*")){
                                                        File.Delete(strFilePath);
                                                    }
                                                }
                                            }catch(Exception error){
                                                string str000 = string.Format("{0} exception caught", error);
                                                Log.WriteErrorLog(" " + str000 + " RFS.011-01");
                                            }
                                            try{
                                                // The first attachment named exactly subject +
                                                // ".eml", or the subject with "/" changed to "_" (so
                                                // "Q1/Q2" matches "Q1_Q2.eml"), is saved, then
                                                // reloaded as both message and mapiMessage, and its
                                                // file is deleted. From then on the inner message
                                                // replaces the wrapper. If the saved file is
                                                // missing, the wrapper is kept.
                                                foreach(Attachment attachment in message.Attachments){
                                                    string strFileNameWWholePath;
                                                    if(attachment.Name == (message.Subject + ".eml")){
                                                        strFileNameWWholePath = tempPath + "/" + System.IO.Path.GetFileName(attachment.Name);
                                                        attachment.Save(strFileNameWWholePath);
                                                        if(!System.IO.File.Exists(strFileNameWWholePath)){
                                                            break;
                                                        }
                                                        message = MailMessage.Load(strFileNameWWholePath);
                                                        mapiMessage = MapiMessage.FromMailMessage(message,Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
                                                        File.Delete(strFileNameWWholePath);
                                                        break;
                                                    }else{
                                                        string strSubject = message.Subject.Replace("/","_");
                                                        if(attachment.Name == (strSubject + ".eml")){
                                                            strFileNameWWholePath = tempPath + "/" + System.IO.Path.GetFileName(attachment.Name);
                                                            attachment.Save(strFileNameWWholePath);
                                                            if(!System.IO.File.Exists(strFileNameWWholePath)){
                                                                break;
                                                            }
                                                            message = MailMessage.Load(strFileNameWWholePath);
                                                            mapiMessage = MapiMessage.FromMailMessage(message,Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
                                                            File.Delete(strFileNameWWholePath);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }catch(Exception error){
                                                string str000 = string.Format("{0} exception caught", error);
                                                Log.WriteErrorLog(" " + str000 + " RFS.011-02");
                                            }
                                        }
                                    } catch(Exception error) {
                                        // If extraction or loading fails, the message is skipped,
                                        // and its item progress update is skipped too.
                                        string str000 = string.Format("{0} exception caught", error);
                                        Log.WriteErrorLog(" " + str000 + " RFS.012");
                                        continue;
                                    }
                                    bResult = true;
                                    // With T31C set, CheckMessageSave decides from sender,
                                    // recipients, subject and date. A false result skips the
                                    // upload, but progress is still updated.
                                    if (T31C) {
                                        bResult = CheckMessageSave(message.From.ToString(), message.To.ToString(),
                                                                   message.Subject.ToString(), message.Date);
                                    }
                                    if (bResult) {
                                        // Only saving types 11 and 15 upload here. For any other
                                        // type, nothing further is done with the message in this
                                        // method.
                                        if (iSavingType == 11 || iSavingType == 15) {
                                            string strHeader = string.Empty;
                                            string strBody = string.Empty;
                                            try {
                                                bool bAttachmentIncluded = false;
                                                // The message is serialized as EML only to measure
                                                // it. It is appended only if that size is under 25
                                                // MiB (26,214,400 bytes), so larger messages, or
                                                // ones that fail to serialize, are passed over
                                                // without being retried.
                                                try {
                                                    MemoryStream ms = new MemoryStream();
                                                    message.Save(ms, SaveOptions.DefaultEml);
                                                    if (ms.Length < 1024 * 1024 * 25) {
                                                        bAttachmentIncluded = true;
                                                    };
                                                } catch(Exception error) {
                                                    string str000 = string.Format("{0} exception caught", error);
                                                    Log.WriteErrorLog(" " + str000 + " in RFS.07601");
                                                }
                                                // The loop ends after a successful append, or at
                                                // once when there is nothing to append, including
                                                // for contact and calendar folders. If a counter
                                                // update fails, the loop goes round again and the
                                                // same message is appended once more.
                                                while (true) {
                                                    try {
                                                        if (bAttachmentIncluded) {
                                                            if (folderInfo.ContainerClass != "IPF.Contact" && folderInfo.ContainerClass != "IPF.Appointment") {
                                                                string strTemp = string.Empty;
                                                                Client.AppendMessage(exchangeFolderInfo.Uri, message);
                                                                try {
                                                                    iCountMailConverted++;
                                                                    iTotMailConverted++;
                                                                    TotEmailCountList[fileIndex] = iTotMailConverted;
                                                                    Tab4ItemStatusUpdateStr = "Email-" + message.Subject;
                                                                } catch(Exception error) {
                                                                    string str000 = string.Format("{0} exception caught", error);
                                                                    Log.WriteErrorLog(" " + str000 + " RFS.07602");
                                                                    continue;
                                                                };
                                                            }
                                                        }
                                                        break;
                                                    } catch(Exception error) {
                                                        string str000 = string.Format("{0} exception caught", error);
                                                        Log.WriteErrorLog(" " + str000 + " in RFS.07603");
                                                        // Setting the flag to 2 before showing the alert
                                                        // marks that an answer is pending; the wait below
                                                        // depends on that value.
                                                        IMAPAppendAlertReturnFlag = 2; //re-export is in progress
                                                        BeginInvokeOnMainThread(() => {
                                                            IMAPAppendAlert();
                                                        });
                                                        // This thread spins until IMAPAppendAlertReturnFlag
                                                        // leaves 2. A value of 1 gives up on this message,
                                                        // and any other value retries the append.
                                                        do {
                                                        } while (IMAPAppendAlertReturnFlag == 2);
                                                        if (IMAPAppendAlertReturnFlag == 1) {
                                                            break;// break out while
                                                        }
                                                    }
                                                }
                                            } catch(Exception error) {
                                                string str000 = string.Format("{0} exception caught", error);
                                                Log.WriteErrorLog(" " + str000 + " RFS.07604");
                                                continue;// skip a message
                                            }
                                        }
                                    }
                                } catch(Exception error) {
                                    string str000 = string.Format("{0} exception caught", error);
                                    Log.WriteErrorLog(" " + str000 + " RFS.077");
                                }
                                try {
                                    // This gives an item status such as "37/120", which is
                                    // refreshed on the main thread after every message that
                                    // reaches this point.
                                    Tab4ItemCountStatusUpdateStr = j.ToString() + "/" + iContentCount.ToString();
                                    //update emails converting counter
                                    BeginInvokeOnMainThread(() => {
                                        UpdateExportStatus();
                                    });
                                    BeginInvokeOnMainThread(() => {
                                        Tab4ItemStatusUpdate();
                                    });
                                } catch(Exception error) {
                                    string str000 = string.Format("{0} exception caught", error);
                                    Log.WriteErrorLog(" " + str000 + " RFS.078");
                                }
                            }
                        } catch(Exception error) {
                            // Any failure not handled per message, such as iterating a null page,
                            // ends paging for this folder; the summary and subfolders still
                            // follow.
                            string str000 = string.Format("{0} exception caught", error);
                            Log.WriteErrorLog(" " + str000 + " RFS.079");
                            break;
                        }
                        i += 50;
                        BeginInvokeOnMainThread(() => {
                            UpdateExportStatus();
                        });
                    }

                    // With saving type 4, the writer is disposed once after all pages, if one
                    // exists.
                    if (iSavingType == 4) {// single mbox
                        if ((object)wr != null) {
                            wr.Dispose();
                        }
                    }

                    // A stop request returns before the summary, the progress step and the
                    // subfolders.
                    if (StopFlag) {
                        return;
                    }
                } //*** End of folder selection the messages converting

                // Each folder that is not a sync-issues folder logs a summary and moves the
                // intermediate bar on by IntermediateProgressValue, even when none of its items
                // were selected.
                if (!folderInfo.DisplayName.ToLower().Contains("sync issues")) {// skip sync issues
                    if (folderInfo.ContainerClass == "IPF.Contact") {
                        Log.WriteLog("Total Contacts Count: " + folderInfo.ContentCount.ToString());
                        Log.WriteLog("Converted Contacts Count: " + iCountContactConverted.ToString());
                    } else if (folderInfo.ContainerClass == "IPF.Appointment") {
                        Log.WriteLog("Total Calendar Count: " + folderInfo.ContentCount.ToString());
                        Log.WriteLog("Converted Calendar Count: " + iCountCalendarConverted.ToString());
                    } else {
                        Log.WriteLog("Total Messages Count: " + folderInfo.ContentCount.ToString());
                        Log.WriteLog("Converted Messages Count: " + iCountMailConverted.ToString());
                    }
                    Log.WriteLog("\n");

                    IntermediateProgress += IntermediateProgressValue;
                    BeginInvokeOnMainThread(() => {
                        UpdateIntermediateProgressBar();
                    });
                }

                // Each child is visited with its tree path extended by its own name. It receives
                // this folder's folderPath, strCurrentFolder and exchangeFolderInfo, so its
                // Exchange folder is resolved relative to them.
                if (folderInfo.HasSubFolders) {
                    foreach (FolderInfo folderInfoTmp in folderInfo.GetSubFolders()) {
                        try {
                            if (StopFlag) {
                                break;
                            }
                            FolderInfo subFolderInfo = folderInfoTmp;
                            string tempTreePath = strTreePath + "/" + subFolderInfo.DisplayName;
                            // With T31C5 set, a child is skipped together with its whole subtree
                            // when any ExcludeFolderList entry appears, case-sensitively, anywhere
                            // in its tree path.
                            if (T31C5) {//excluding selected folders
                                bool iFileFlagEx = false;
                                foreach (string strTemp in ExcludeFolderList) {
                                    if (tempTreePath.IndexOf(strTemp) != -1) {
                                        iFileFlagEx = true;
                                        break;
                                    }
                                }
                                if (iFileFlagEx) {
                                    continue;
                                }
                            }
                            ReadFolderStructureEWS(iSavingType, subFolderInfo, pst, folderInfo_Write, folderPath, tempTreePath, strCurrentFolder, ListSelectedPath, pst, fileIndex, iFileFlag, exchangeFolderInfo, eWSClient, rootUri);
                        } catch(Exception error) {
                            string str000 = string.Format("{0} exception caught", error);
                            Log.WriteErrorLog(" " + str000 + " RFS.080");
                            // After a failure, the child is retried from its enumeration entry
                            // with its own tree path.
                            ReadFolderStructureEWS(iSavingType, folderInfoTmp, pst, folderInfo_Write, folderPath, strTreePath + "/" + folderInfoTmp.DisplayName, strCurrentFolder, ListSelectedPath, pst, fileIndex, iFileFlag, exchangeFolderInfo, eWSClient, rootUri);
                        }
                    }
                }

                // Open output handles are closed and cleared after the subfolders are done. If
                // that fails, wr is disposed as a last step.
                try {
                    if ((object)fileStreamWrite != null)
                    {
                        fileStreamWrite.Close();
                        fileStreamWrite = null;
                    }
                    if ((object)wr_temp != null) {
                        wr_temp.Dispose();
                        wr_temp = null;
                    }
                } catch(Exception error) {
                    string str000 = string.Format("{0} exception caught", error);
                    Log.WriteErrorLog(" " + str000 + " in VC.Thread168");
                    if ((object)wr != null) {
                        wr.Dispose();
                    }
                }
            } catch(Exception error) {
                // Any failure not caught by an inner block is logged, and the call ends without
                // processing the rest of this folder.
                string str000 = string.Format("{0} exception caught", error);
                Log.WriteErrorLog(" " + str000 + " RFS.081");
            }
        }
    }
}
