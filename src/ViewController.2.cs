/*
 * Runs one export job on a background worker. Each input mail store is opened with Aspose
 * PersonalStorage and sent to the target chosen by iExportType: one PST or one PST per file,
 * per-file folders, a staged OLM archive, an mbox tree for the THUNDERBIRD type, or folders on an
 * IMAP server. Setup comes first. It creates the shared target (the single PST, the IMAP login
 * with a MailKit fallback, or the dated .sbd folder with its run-wide mbox writer). Then a loop
 * over inputOSTFilesList builds a destination for each file, calls ReadFolderStructure, and
 * records the result. The job ends by releasing clients and stores, packing the OLM, and clearing
 * temp files. Shared controller fields carry the input lists, counters, status lists and StopFlag.
 * Every UI change is queued with BeginInvokeOnMainThread.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Timers;

using Microsoft.Identity.Client;

using MimeKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit;
using MailKit.Search;

using AppKit;

using ExchangeMailbox;

using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;

using NReco.Csv;


namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// The DoWork handler of a BackgroundWorker, so it runs off the main thread. It reads the
        /// job from controller fields: iExportType, inputOSTFilesList, inputListFin,
        /// inputListFinRoot, TotFolderCountList, strDestFilePath and the login fields. A setup
        /// failure queues an alert plus the UI reset and returns before any file is read.
        /// Exceptions from the body are caught by the two outer handlers, which log them and queue
        /// a completion call.
        /// </summary>
        private void bkThreadTab4Next_DoWork(object sender, DoWorkEventArgs eArgs)
        {
            try
            {
                // The log header has its own try. If logging fails, the failure is recorded under
                // the Thread01 tag and the export still goes ahead.
                Log.WriteLog("\n\n");
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("Start Date & Time : " + DateTime.Now.ToString());
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("\n");
            }
            catch (System.Exception e)
            {
                // Each handler appends a tag of the form "in VC.ThreadNN" to show which step
                // failed. Some tags appear in several blocks (Thread0201, Thread0204 and
                // Thread020401), so a tag alone does not always single out one place.
                string error = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + error + " in VC.Thread01");
            }
            try
            {
                // GetExportTypeString and ThreadInitializaion run inside the outermost try. If
                // either throws, the whole export is skipped and the last handler hides the
                // progress bar and calls OnExportComplete.
                string exportTypeStr = GetExportTypeString(iExportType);
                Log.WriteLog("Saving Type : " + exportTypeStr);
                Log.WriteLog("\n");

                ThreadInitializaion();

                try
                {
                    // listCount is the zero-based index of the current input file. It selects the
                    // entry in TotFolderCountList and inputListFinRoot and is matched against the
                    // index prefix of inputListFin. It goes up once per file at FileEnd, whether
                    // the file was read or skipped.
                    int listCount = 0;
                    // One list is reused for every file. It is cleared at the top of each pass and
                    // refilled with the folder selections that belong to that file.
                    List<string> selectedFoldersListForCurrentFile = new List<string>();

                    Aspose.Email.Storage.Pst.PersonalStorage pstPStore = null;
                    
                    // Integer division gives each file a share of 100. With 3 files the share is
                    // 33, so after the last file the total is 99, not 100. An empty input list
                    // makes this line throw, and the run goes straight to the handler that queues
                    // OnExportCompleteInCaseOfError.
                    ProgressValue = 100 / inputOSTFilesList.Count;

                    int inputFileCount = inputOSTFilesList.Count;

                    // rootfolder is the PST folder that ReadFolderStructure writes into. In
                    // single-PST mode folderInfo keeps the store's root so that each file can
                    // start again from the top. In the other modes folderInfo stays null, and
                    // rootfolder is null unless a per-file PST sets it.
                    Aspose.Email.Storage.Pst.FolderInfo rootfolder= null;
                    Aspose.Email.Storage.Pst.FolderInfo folderInfo = null;

                    // The IMAP folder counter is set back to 1 before any folder is created in
                    // this run.
                    iIMAPFolderCount = 1;

                    // The DateTime and its list of formats are taken once, so every name built
                    // from datetimeFormats[15] or [36] during this run has the same time stamp.
                    // The list comes from the current culture, so the pattern found at a given
                    // index depends on that culture.
                    DateTime dateInfo = DateTime.Now;
                    string[] datetimeFormats = dateInfo.GetDateTimeFormats();

                    // This mbox writer and its stream cover the whole run. Only the THUNDERBIRD
                    // setup below sets them. The writer is passed by ref into every
                    // ReadFolderStructure call, and both are closed after the loop.
                    MboxrdStorageWriter mboxrdStorageWriter = null;
                    System.IO.FileStream fileStreamMB = null;

                    // Single-PST mode. When bSelectedChcekBox1Val is false, all input files go
                    // into one PST in strDestFilePath, each under its own folder path. When it is
                    // true, this block is skipped and a separate PST is made for each file inside
                    // the loop.
                    if (iExportType == (int)EXPORTTYPE.PST && !bSelectedChcekBox1Val)
                    {
                        
                        // The pattern at index 15 of the culture's format list provides the date
                        // part of the PST file name and of the store's display name.
                        string strFileDate = datetimeFormats[15];
                        string pstFilePath = strDestFilePath + "/" + strFileDate + "_TalsaTix.pst";

                        int iOfNum = 1;

                        // This finds the first unused name. If the base name exists, "_1" is
                        // tried, then "_2", and so on, so an existing PST file is not replaced.
                        while (File.Exists(pstFilePath))
                        {
                            pstFilePath = strDestFilePath + "/" + strFileDate + "_TalsaTix_" + iOfNum.ToString() + ".pst";
                            iOfNum++;
                        }

                        try
                        {
                            // The store is created in Unicode format. Its RootFolder becomes both
                            // the current write folder and the saved folderInfo, and the store's
                            // display name is set to the dated name.
                            pstPStore = Aspose.Email.Storage.Pst.PersonalStorage.Create(pstFilePath, FileFormatVersion.Unicode);
                            rootfolder = pstPStore.RootFolder;
                            folderInfo = rootfolder;
                            pstPStore.Store.ChangeDisplayName(strFileDate + "_TalsaTix");
                        }
                        catch (Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread02");
                            
                            // The alert and the UI reset are posted to the main thread, as on
                            // the IMAP failure paths; returning ends the worker before any file
                            // is processed.
                            BeginInvokeOnMainThread(() =>
                            {
                                NSAlert objNSAlert = new NSAlert()
                                {
                                    AlertStyle = NSAlertStyle.Warning,
                                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                                    MessageText = "Error in creating pst file."
                                };

                                objNSAlert.RunModal();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                HideFirstProgressBar();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                ShowXButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                EnableTab4BackButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                BackButtonClick(null);
                            });
                            return;
                        }
                    }

                    // IMAP setup tries the Aspose client first and sets iIMAPLoginType to 1. If
                    // that client cannot be built or its connection cannot be read, MailKitLogin
                    // is used and the type becomes 2. Later branches check this value to choose
                    // the client that creates folders and the source of the hierarchy delimiter.
                    if (iExportType == (int)EXPORTTYPE.IMAP)
                    {
                        try
                        {
                            bool IMAPMKLogin = true;
                            if (inputOSTFilesList.Count > 0)
                            {
                                int Imapportnum = 993;
                                // IMAPPort must parse as an integer. A non-numeric value throws
                                // outside the inner try. The outer IMAP handler then picks the
                                // alert from the exception text and resets the UI.
                                Imapportnum = Int32.Parse(IMAPPort);
                                try
                                {
                                    // The client is built from the form's host, port, address and
                                    // password. SSLExplicit is assigned after construction.
                                    imapClient = new Aspose.Email.Clients.Imap.ImapClient(IMAPHost, Imapportnum, IMAPEmail, IMAPPass);
                                    imapClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.SSLExplicit;
                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread0201");
                                    // string.Format with "{0}" uses the exception's ToString, so
                                    // the search covers the type name, message, inner exceptions
                                    // and stack. If "Invalid Credentials" is found, the login
                                    // alert is shown and the run stops without trying MailKit. Any
                                    // other failure sets IMAPMKLogin false so that MailKit is
                                    // tried.
                                    if (error.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPLoginAlert();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            HideFirstProgressBar();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            ShowXButton();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            EnableTab4BackButton();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            BackButtonClick(null);
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        IMAPMKLogin = false;
                                    }
                                }

                                if (IMAPMKLogin)
                                {
                                    // Reading these properties serves as a probe. If
                                    // CurrentConnection throws, IMAPMKLogin turns false and the
                                    // MailKit path below runs instead. If it succeeds, the Aspose
                                    // client is used for the whole run.
                                    string accessToken = imapClient.AccessToken;
                                    try
                                    {
                                        var imapClientConect = imapClient.CurrentConnection;
                                        iIMAPLoginType = 1;
                                     }
                                    catch (System.Exception e)
                                    {
                                        string error = string.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + error + " in VC.Thread0202001");
                                        IMAPMKLogin = false;
                                    }
                                }
                            
                                if (IMAPMKLogin == false)
                                {
                                    // A return of 1 from MailKitLogin counts as a failed login:
                                    // the general IMAP alert appears, the UI is reset and the
                                    // worker returns. Any other value is treated as success, and
                                    // type 2 makes the later folder code use imapClientMK.
                                    int flag = MailKitLogin();

                                    if (flag == 1)
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPAlert();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            HideFirstProgressBar();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            ShowXButton();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            EnableTab4BackButton();
                                        });
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            BackButtonClick(null);
                                        });
                                        return;
                                    }

                                    iIMAPLoginType = 2;
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            // This catches any other failure in IMAP setup and picks the alert
                            // from the exception text. "Invalid Credentials" shows the login
                            // alert. "TimeoutException" shows the timeout alert; it matches when
                            // that type name appears anywhere in the text, inner exceptions
                            // included. Anything else shows the general alert. The same four
                            // UI-reset calls follow, and the run ends.
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread0204");

                            if (error.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPLoginAlert();

                                });
                            }
                            else if (error.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPTimeOutAlert();

                                });
                            }
                            else
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPAlert();

                                });
                             }
                            
                            BeginInvokeOnMainThread(() =>
                            {
                                HideFirstProgressBar();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                ShowXButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                EnableTab4BackButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                BackButtonClick(null);
                            });
                            return;
                        }
                    }
                    // GMAIL setup uses the fixed Constants.GMAIL_HOST and port 993. It has no
                    // MailKit fallback and does not set iIMAPLoginType, so every later GMAIL
                    // branch uses imapClient directly.
                    if (iExportType == (int)EXPORTTYPE.GMAIL)
                    {
                        try
                        {
                            if (inputOSTFilesList.Count > 0)
                            {
                                int Imapportnum = 993;
                                try
                                {
                                    // An address with no "@" gets Constants.GMAIL_DOMAIN appended.
                                    // The IMAPEmail field itself is changed, so the completed
                                    // address also appears in the destination line written to the
                                    // log for each file.
                                    if (IMAPEmail.LastIndexOf("@") == -1)
                                    {
                                        IMAPEmail += Constants.GMAIL_DOMAIN;
                                    }
                                    imapClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.GMAIL_HOST, Imapportnum, IMAPEmail, IMAPPass);
                                    // This client gets a Timeout of 40000. The IMAP path above
                                    // does not set one.
                                    imapClient.Timeout = 40000;
                                    imapClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.SSLExplicit;

                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread0201");

                                    if (error.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPLoginAlert();

                                        });

                                    }
                                    else if (error.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPTimeOutAlert();

                                        });
                                    }
                                    else
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPAlert();

                                        });
                                    }
                                   
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        HideFirstProgressBar();
                                    });
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        ShowXButton();
                                    });
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        EnableTab4BackButton();
                                    });
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        BackButtonClick(null);
                                    });
                                    return;
                                }
                                // These reads act as a probe, as in the IMAP path. Here a throw is
                                // not caught locally. It reaches the handler below, which shows
                                // the alert that matches the text and ends the run.
                                string accessToken = imapClient.AccessToken;
                                var imapClientConect = imapClient.CurrentConnection;
                                if (imapClient == null)
                                {
                                    Log.WriteErrorLog("imapclient is null in VC.Thread0203");
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        BackButtonClick(null);
                                    });

                                    return;
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread0204");
                            if (error.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPLoginAlert();

                                });

                            }
                            else if (error.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPTimeOutAlert();

                                });
                            }
                            else
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPAlert();

                                });
                            }
                            
                            BeginInvokeOnMainThread(() =>
                            {
                                HideFirstProgressBar();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                ShowXButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                EnableTab4BackButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                BackButtonClick(null);
                            });
                            return;

                        }
                    }
                    // YAHOO setup follows the GMAIL steps but uses Constants.YAHOO_HOST and
                    // Constants.YAHOO_DOMAIN. Errors are routed to the same three alerts, and
                    // there is no MailKit fallback.
                    if (iExportType == (int)EXPORTTYPE.YAHOO)
                    {
                        try
                        {
                            if (inputOSTFilesList.Count > 0)
                            {
                                int Imapportnum = 993;
                                try
                                {
                                    if (IMAPEmail.LastIndexOf("@") == -1)
                                    {
                                        IMAPEmail += Constants.YAHOO_DOMAIN;
                                    }
                                    imapClient = new Aspose.Email.Clients.Imap.ImapClient(Constants.YAHOO_HOST, Imapportnum, IMAPEmail, IMAPPass);
                                    imapClient.Timeout = 40000;
                                    imapClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.SSLExplicit;

                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread0201");

                                    if (error.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPLoginAlert();

                                        });

                                    }
                                    else if (error.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPTimeOutAlert();

                                        });
                                    }
                                    else
                                    {
                                        BeginInvokeOnMainThread(() =>
                                        {
                                            IMAPAlert();

                                        });
                                    }
                                 
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        HideFirstProgressBar();
                                    });
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        ShowXButton();
                                    });
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        EnableTab4BackButton();
                                    });
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        BackButtonClick(null);
                                    });
                                    return;
                                }
                                string accessToken = imapClient.AccessToken;
                                var imapClientConect = imapClient.CurrentConnection;
                                if (imapClient == null)
                                {
                                    Log.WriteErrorLog("imapclient is null in VC.Thread0203");
                                    BeginInvokeOnMainThread(() =>
                                    {
                                        BackButtonClick(null);
                                    });

                                    return;
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread0204");
                             if (error.IndexOf("Invalid Credentials", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPLoginAlert();

                                });
                            }
                            else if (error.IndexOf("TimeoutException", StringComparison.CurrentCultureIgnoreCase) != -1)
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPTimeOutAlert();

                                });

                            }
                            else
                            {
                                BeginInvokeOnMainThread(() =>
                                {
                                    IMAPAlert();

                                });
                            }
                              
                            BeginInvokeOnMainThread(() =>
                            {
                                HideFirstProgressBar();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                ShowXButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                EnableTab4BackButton();
                            });
                            BeginInvokeOnMainThread(() =>
                            {
                                BackButtonClick(null);
                            });
                            return;

                        }
                    }
                    // THUNDERBIRD setup finds a base folder and creates a dated ".sbd" folder
                    // inside it. It then opens the run-wide mbox file, which has the same name
                    // without ".sbd", in the base folder. If FindThunderbirdPath returns the text
                    // "Not Found", the chosen destination folder is used as the base.
                    if (iExportType == (int)EXPORTTYPE.THUNDERBIRD)
                    {
                        string threderProfilePath = FindThunderbirdPath();
                        if (threderProfilePath == "Not Found")
                        {
                            threderProfilePath = strDestFilePath;
                        }
                        

                        try
                        {

                            // A base path of length zero sets flag12 to 1. The per-file
                            // THUNDERBIRD branches then use strDestFilePath instead of
                            // TBProfilePath as the parent folder.
                            if (threderProfilePath.Length > 0)
                            {

                                TBProfilePath = threderProfilePath;
                                
                                if (TBProfilePath.Length <= 0)
                                {

                                    flag12 = 1;
                                }
                                else
                                {
                                    string strDate = datetimeFormats[15];

                                    string strParentFolder = TBProfilePath;
                                    
                                    // Example: with base "/p", the folder is
                                    // "/p/<prefix>_<date>.sbd" and the mbox file is
                                    // "/p/<prefix>_<date>". strDestFilePath and
                                    // strDestFilePathForDisplay now point at the .sbd folder, so
                                    // per-file folders and the destination log use it.
                                    TBProfilePath = TBProfilePath + "/TalsaTix_" + strDate + ".sbd";
                                    strDestFilePathForDisplay = TBProfilePath;
                                    strDestFilePath = TBProfilePath;
                                    try
                                    {
                                        // A failure to create the folder is only logged. The
                                        // Exists check that follows decides whether the mbox file
                                        // is opened.
                                        System.IO.Directory.CreateDirectory(TBProfilePath);
                                    }
                                    catch (System.Exception e)
                                    {
                                        string error = string.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + error + " in VC.Thread0205");
                                    }
                                    if (System.IO.Directory.Exists(TBProfilePath))
                                    {
                                        try
                                        {
                                            string mbFilePath = strParentFolder + "/TalsaTix_" + strDate;
                                            try
                                            {
                                                // FileMode.Create empties any file of the same name.
                                                // If opening fails, the writer stays null,
                                                // MboxErrorAlert is queued and the run goes on
                                                // without the run-wide writer.
                                                fileStreamMB = new System.IO.FileStream(mbFilePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                                                mboxrdStorageWriter = new MboxrdStorageWriter(fileStreamMB, false);
                                            }
                                            catch (System.Exception e)
                                            {
                                                string error = string.Format("{0} exception caught", e);
                                                Log.WriteErrorLog(" " + error + " in VC.Thread0206");

                                                if(mboxrdStorageWriter != null)
                                                    mboxrdStorageWriter.Dispose();
                                                
                                                BeginInvokeOnMainThread(() =>
                                                {
                                                    MboxErrorAlert();
                                                });
                                            }
                                        }
                                        catch (System.Exception e)
                                        {
                                            string error = string.Format("{0} exception caught", e);
                                            Log.WriteErrorLog(" " + error + " in VC.Thread0207");
                                        }
                                    }


                                }
                            }
                            else
                            {

                                flag12 = 1;
                            }
                        }
                        catch (System.Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread0208");
                        }
                    }

                    string TalsaTixFolder = strDestFilePath;

                    // The per-file loop. Each pass decodes the entry, builds a destination for the
                    // export type, reads the source with ReadFolderStructure and records the
                    // outcome at FileEnd. Errors inside a pass are logged or jump to FileEnd, so
                    // the remaining files still run. A few parse failures escape the loop and end
                    // the run.
                    foreach (string filePath in inputOSTFilesList)
                    {
                        
                        // In this method StopFlag is checked only here, before each file starts.
                        // After a break the rest of the list is skipped, but the clean-up after
                        // the loop still runs and the log says the conversion was aborted.
                        if (StopFlag == true)
                        {
                            break;
                        }

                        MboxrdStorageWriter mboxrdStorageWriterInner = null;
                        System.IO.FileStream fileStreamMBInner = null;


                        // Each entry is a one-digit marker followed by the path: "1/data/a.pst"
                        // gives isOST 1 and the path "/data/a.pst". Marker 1 places the output
                        // relative to inputListFinRoot[listCount]. Any other digit builds the
                        // destination from the file name alone. A non-digit first character makes
                        // Int32.Parse throw and ends the run.
                        int isOST = Int32.Parse(filePath.Substring(0, 1));
                        
                        string inpOstFilePath = filePath.Remove(0, 1);
                        // The Thunderbird setup above may have replaced strDestFilePath with the
                        // new .sbd folder. TalsaTixFolder captured that value, and this restores it
                        // before each file.
                        strDestFilePath = TalsaTixFolder;
                        rootfolder = folderInfo;

                        // This one-based counter is shown as "n/total". It is also multiplied by
                        // ProgressValue to give FileProgress.
                        iFileCountForDispaly++;


                        selectedFoldersListForCurrentFile.Clear();
                        // This is the file's status slot. FileEnd later sets it to "Complete",
                        // "aborted" or "Failed".
                        ExportedStatusList.Insert(iFileCount, "in progress");

                        // The file's share of the progress bar is divided among its folders. A
                        // folder count of zero would cause a division by zero, so the step is set
                        // to 0 instead.
                        if (TotFolderCountList[listCount] == 0)
                            IntermediateProgressValue = 0;
                        else
                            IntermediateProgressValue = ProgressValue / TotFolderCountList[listCount];

                        // Builds status text such as "2/5" and the current path. The display is
                        // updated on the main thread because this code runs on the worker.
                        Tab4FilesCountStatusUpdateStr = iFileCountForDispaly.ToString();
                        Tab4FilesCountStatusUpdateStr += "/";
                        Tab4FilesCountStatusUpdateStr += inputOSTFilesList.Count.ToString();
                        Tab4FileStatusUpdateStr = inpOstFilePath;
                        

                        BeginInvokeOnMainThread(() =>
                        {
                            Tab4FileStatusUpdate();

                        });

                        // inputListFin entries have the form "index:folder". Only entries whose
                        // index equals listCount are kept, with the index and colon removed: for
                        // file 1, "1:Inbox/Sub" adds "Inbox/Sub". An entry with no colon leaves
                        // selIndex empty, so Int32.Parse throws and the run ends.
                        foreach (string selFolders in inputListFin)
                        {
                            int nComIndex = selFolders.IndexOf(":", StringComparison.CurrentCultureIgnoreCase);
                            string selIndex = "";
                            if (nComIndex != -1)
                            {
                                selIndex = selFolders.Substring(0, nComIndex);
                            }

                            if (Int32.Parse(selIndex) == listCount)
                            {
                                selectedFoldersListForCurrentFile.Add(selFolders.Remove(0, (nComIndex + 1)));
                                
                            }
                        }
                        
                        System.IO.FileInfo fileInfos = new System.IO.FileInfo(inpOstFilePath);

                        // fileNameWoExt is FileInfo.Name with its extension included.
                        // typedFileName removes as many characters as the extension has: "a.pst"
                        // minus ".pst" gives "a". A name with no extension stays unchanged.
                        string fileNameWoExt = fileInfos.Name;
                        string ext = fileInfos.Extension;

                        string typedFileName = fileNameWoExt.Remove(fileNameWoExt.Length - ext.Length, ext.Length);

                        string strDate = datetimeFormats[15];

                        // strSubFolder is used only by the PST and file-output paths. It is either
                        // the folder path inside the single PST or the subfolder mirrored under
                        // the destination.
                        string strSubFolder = "";

                        // destFolderPathOst starts as the run's destination folder. It is then
                        // rebuilt for each export type as a disk folder, an IMAP folder name, or
                        // an empty string for the default folder.
                        string destFolderPathOst = TalsaTixFolder;

                        if (isOST == 1)
                        {
                            if (iExportType == (int)EXPORTTYPE.THUNDERBIRD)
                            {
                               
                                string strParentFolder = "";

                                string sourceDirPath = "";

                                try
                                {
                                    // If flag12 is 1, the output tree is built under
                                    // strDestFilePath. Otherwise it is built under TBProfilePath,
                                    // which is the dated .sbd folder from setup.
                                    if (flag12 == 1)
                                    {
                                        strParentFolder = strDestFilePath;
                                    }
                                    else
                                    {
                                        strParentFolder = TBProfilePath;
                                    }
                                    sourceDirPath = inputListFinRoot[listCount];

                                    // The source root is found without regard to case and removed
                                    // together with the one separator after it. Root "/data/Mail"
                                    // and file "/data/Mail/Work/a.pst" give "Work/a.pst". If the
                                    // root is not found, sourceDirPath is left holding the root
                                    // string.
                                    int iComIndex = inpOstFilePath.IndexOf((sourceDirPath), StringComparison.CurrentCultureIgnoreCase);

                                    if (iComIndex != -1)
                                    {
                                        sourceDirPath = inpOstFilePath.Remove(iComIndex, (sourceDirPath.Length + 1));
                                                                       
                                    }

                                    string strFolderToCreate = strParentFolder;
                                    string strFolderCreateWithPath = "";

                                    string strFolderPath = sourceDirPath;
                                    // Each name returned by getSubDirInfo becomes one level. The
                                    // loop creates "<name>.sbd" inside the current folder and a
                                    // file with the same name next to it. For names A and B under
                                    // P, this gives P/A.sbd with file P/A, then P/A.sbd/B.sbd with
                                    // file P/A.sbd/B.
                                    string[] strFolderCreate = getSubDirInfo(strFolderPath);

                                    if (strFolderCreate != null)
                                    {
                                        for (int i = 0; i < strFolderCreate.Length; i++)
                                        {
                                            string parentfoldercreate = strFolderCreate[i];
                                            strFolderCreateWithPath = strFolderToCreate;
                                            strFolderToCreate += "/";
                                            strFolderToCreate += parentfoldercreate + ".sbd";

                                            if (!System.IO.Directory.Exists(strFolderToCreate))
                                            {
                                                System.IO.Directory.CreateDirectory(strFolderToCreate);
                                            }

                                            if (System.IO.Directory.Exists(strFolderToCreate))
                                            {
                                                try
                                                {
                                                    string filePathToCreate = strFolderCreateWithPath + "/" + parentfoldercreate;

                                                    if (!File.Exists(filePathToCreate))
                                                    {
                                                        // Only the deepest level's file is opened as an mbox
                                                        // with a writer. The levels above it get empty
                                                        // files. A file that already exists is left alone,
                                                        // and no writer is opened for it.
                                                        if (i == strFolderCreate.Length - 1)
                                                        {
                                                            try
                                                            {
                                                                fileStreamMBInner = new System.IO.FileStream(filePathToCreate, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                                                                mboxrdStorageWriterInner = new MboxrdStorageWriter(fileStreamMBInner, false);
                                                            }
                                                            catch (System.Exception e)
                                                            {
                                                                string error = string.Format("{0} exception caught", e);
                                                                Log.WriteErrorLog(" " + error + " in VC.Thread0209");

                                                                if (mboxrdStorageWriterInner != null)
                                                                    mboxrdStorageWriterInner.Dispose();

                                                                BeginInvokeOnMainThread(() =>
                                                                {
                                                                    MboxErrorAlert();
                                                                });
                                                                // This continue sits inside the per-level for loop,
                                                                // so it moves on to the next directory level, not to
                                                                // the next file; the file counters advance once, at
                                                                // the end of the file.
                                                                continue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // File.Create returns an open stream, and Close
                                                            // releases it at once. The empty file is created
                                                            // next to its .sbd folder.
                                                            File.Create(filePathToCreate).Close();
                                                        }
                                                    }
                                                 }
                                                catch (System.Exception e)
                                                {
                                                    string error = string.Format("{0} exception caught", e);
                                                    Log.WriteErrorLog(" " + error + " in VC.Thread0210");
                                                    
                                                    // As above, this continue advances the
                                                    // directory-level loop.
                                                    continue;
                                                }

                                            }
                                        }
                                    }
                                    // The deepest .sbd folder becomes this file's destination. If
                                    // getSubDirInfo returned null, the destination stays at the
                                    // parent folder.
                                    destFolderPathOst = strFolderToCreate;
                                    
                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread02011");

                                    // This skips the reading of the current file. The end of the
                                    // file still runs: the counters advance, the file is marked
                                    // "Failed" and its writer is released.
                                    goto FileEnd;
                                }


                            }
                            else if (iExportType == (int)EXPORTTYPE.IMAP)
                            {
                                // The IMAP folder name is "<prefix>_<date>/" followed by the path
                                // relative to the source root. It is just "<prefix>_<date>" when
                                // nothing remains after the root is removed.
                                string sourceDirPath = inputListFinRoot[listCount];
                                
                                int iComIndex = inpOstFilePath.IndexOf((sourceDirPath), StringComparison.CurrentCultureIgnoreCase);

                                if (iComIndex != -1)
                                {
                                    sourceDirPath = inpOstFilePath.Remove(iComIndex, (sourceDirPath.Length + 1));

                                }
                                string strDate1 = datetimeFormats[15];

                                if (sourceDirPath.Length > 0)
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1 + "/" + sourceDirPath;
                                }
                                else
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1;
                                }
                                try
                                {
                                    
                                    
                                    // The hierarchy delimiter comes from the client that logged
                                    // in. Type 1 reads imapClient.Delimiter. Type 2 reads the
                                    // separator of the first personal namespace in MailKit.
                                    if (iIMAPLoginType == 1)
                                    {
                                        strDelimeter = imapClient.Delimiter;

                                    }
                                    if (iIMAPLoginType == 2)
                                    {
                                        char delimeterChar = imapClientMK.GetFolder(imapClientMK.PersonalNamespaces[0]).DirectorySeparator;
                                        strDelimeter = delimeterChar + "";
                                    }
                                    // With "." as the delimiter, the path form is dropped. The
                                    // name becomes the prefix plus datetimeFormats[36], with
                                    // spaces and colons turned into underscores. That value is
                                    // stored in strIMAPFolder and strIMAPFolderRoot before the
                                    // remaining punctuation is stripped, so those fields can still
                                    // hold dots and other characters the destination loses. No
                                    // folder is created here for this case.
                                    if (strDelimeter == ".")
                                    {
                                        destFolderPathOst = "TalsaTix_" + datetimeFormats[36];
                                        destFolderPathOst = destFolderPathOst.Replace(" ", "_");
                                        destFolderPathOst = destFolderPathOst.Replace(":", "_");
                                        strIMAPFolder = destFolderPathOst;
                                        strIMAPFolderRoot = destFolderPathOst;
                                        destFolderPathOst = destFolderPathOst.Replace(".", "_");
                                        destFolderPathOst = destFolderPathOst.Replace(",", "");
                                        destFolderPathOst = destFolderPathOst.Replace("~", "");
                                        destFolderPathOst = destFolderPathOst.Replace("`", "");
                                        destFolderPathOst = destFolderPathOst.Replace("!", "");
                                        destFolderPathOst = destFolderPathOst.Replace("@", "");
                                        destFolderPathOst = destFolderPathOst.Replace("#", "");
                                        destFolderPathOst = destFolderPathOst.Replace("$", "");
                                        destFolderPathOst = destFolderPathOst.Replace("%", "");
                                        destFolderPathOst = destFolderPathOst.Replace("^", "");
                                        destFolderPathOst = destFolderPathOst.Replace("&", "");
                                        destFolderPathOst = destFolderPathOst.Replace("(", "");
                                        destFolderPathOst = destFolderPathOst.Replace(")", "");
                                        destFolderPathOst = destFolderPathOst.Replace("#", "");
                                        destFolderPathOst = destFolderPathOst.Replace("+", "");
                                        destFolderPathOst = destFolderPathOst.Replace("=", "");
                                        destFolderPathOst = destFolderPathOst.Replace("{", "");
                                        destFolderPathOst = destFolderPathOst.Replace("}", "");
                                        destFolderPathOst = destFolderPathOst.Replace("[", "");
                                        destFolderPathOst = destFolderPathOst.Replace("]", "");
                                        destFolderPathOst = destFolderPathOst.Replace(";", "");
                                        destFolderPathOst = destFolderPathOst.Replace("'", "");

                                    }

                                    // CreateIMAPFolder can rewrite the name through ref. A return
                                    // of 1 leads to one retry with "INBOX." in front and spaces
                                    // turned into underscores. The result of the retry is not
                                    // checked.
                                    if (iIMAPLoginType == 1 && strDelimeter != ".")
                                    {
                                        if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                        {
                                            destFolderPathOst = "INBOX." + destFolderPathOst;
                                            destFolderPathOst = destFolderPathOst.Replace(" ", "_");

                                            CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                        }
                                    }
                                    // The MailKit path drops the relative path and uses
                                    // "<prefix>_<date>" alone, with strDate taken from the same
                                    // format index. folderMK and folderMKRoot are both set to the
                                    // namespace root before CreateMKIMAPFolder is called.
                                    if (iIMAPLoginType == 2 && strDelimeter != ".")
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate;
                                        folderMK = imapClientMK.GetFolder(imapClientMK.PersonalNamespaces[0]);
                                        folderMKRoot = folderMK;
                                        CreateMKIMAPFolder(ref destFolderPathOst, imapClientMK);
                                        
                                    }
                                    
                                }
                                catch (System.Exception e)
                                {
                                    // Folder errors are only logged. The file is still read into
                                    // whatever destFolderPathOst holds at that point.
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                }

                            }
                            else if (iExportType == (int)EXPORTTYPE.GMAIL)
                            {
                                // If bDefaultFolder is true, no folder is created and
                                // ReadFolderStructure receives an empty destination name.
                                if (bDefaultFolder == false)
                                {
                                    string sourceDirPath = inputListFinRoot[listCount];
                                    
                                    int iComIndex = inpOstFilePath.IndexOf((sourceDirPath), StringComparison.CurrentCultureIgnoreCase);

                                    if (iComIndex != -1)
                                    {
                                        sourceDirPath = inpOstFilePath.Remove(iComIndex, (sourceDirPath.Length + 1));

                                    }
                                    string strDate1 = datetimeFormats[15];
                                    if (sourceDirPath.Length > 0)
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1 + "/" + sourceDirPath;
                                    }
                                    else
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1;
                                    }
                                    try
                                    {
                                        // A "." delimiter would split names into hierarchy levels,
                                        // so dots in the name are changed to ":" first: "P.1/Work"
                                        // becomes "P:1/Work".
                                        if (imapClient.Delimiter == ".")
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace(".", ":");
                                        }

                                        // If creation returns 1, the name is tried once more with
                                        // "INBOX." in front. The result of that second attempt is
                                        // not checked.
                                        if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                        {
                                            destFolderPathOst = "INBOX." + destFolderPathOst;

                                            CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        string error = string.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                    }
                                }
                                else
                                {
                                    destFolderPathOst = "";
                                }


                            }
                            else if (iExportType == (int)EXPORTTYPE.YAHOO)
                            {
                                // YAHOO follows the GMAIL steps exactly, using the same imapClient
                                // and the same bDefaultFolder test.
                                if (bDefaultFolder == false)
                                {
                                    string sourceDirPath = inputListFinRoot[listCount];

                                    int iComIndex = inpOstFilePath.IndexOf((sourceDirPath), StringComparison.CurrentCultureIgnoreCase);

                                    if (iComIndex != -1)
                                    {
                                        sourceDirPath = inpOstFilePath.Remove(iComIndex, (sourceDirPath.Length + 1));

                                    }
                                    string strDate1 = datetimeFormats[15];
                                    if (sourceDirPath.Length > 0)
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1 + "/" + sourceDirPath;
                                    }
                                    else
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1;
                                    }
                                    try
                                    {
                                        if (imapClient.Delimiter == ".")
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace(".", ":");
                                        }

                                        if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                        {
                                            destFolderPathOst = "INBOX." + destFolderPathOst;

                                            CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        string error = string.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                    }
                                }
                                else
                                {
                                    destFolderPathOst = "";
                                }


                            }
                            else if (iExportType == (int)EXPORTTYPE.AOL)
                            {
                                // AOL builds the same dated, relative folder as GMAIL but does not
                                // check bDefaultFolder, so a folder is always requested.
                                string sourceDirPath = inputListFinRoot[listCount];
                                
                                int iComIndex = inpOstFilePath.IndexOf((sourceDirPath), StringComparison.CurrentCultureIgnoreCase);

                                if (iComIndex != -1)
                                {
                                    sourceDirPath = inpOstFilePath.Remove(iComIndex, (sourceDirPath.Length + 1));

                                }
                                string strDate1 = datetimeFormats[15];
                                if (sourceDirPath.Length > 0)
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1 + "/" + sourceDirPath;
                                }
                                else
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1;
                                }
                                try
                                {
                                    if (imapClient.Delimiter == ".")
                                    {
                                        destFolderPathOst = destFolderPathOst.Replace(".", ":");
                                    }

                                    if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                    {
                                        destFolderPathOst = "INBOX." + destFolderPathOst;

                                        CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                }

                            }
                            else if (iExportType == (int)EXPORTTYPE.GODADDY)
                            {
                                // GODADDY follows the AOL steps exactly.
                                string sourceDirPath = inputListFinRoot[listCount];
                                
                                int iComIndex = inpOstFilePath.IndexOf((sourceDirPath), StringComparison.CurrentCultureIgnoreCase);

                                if (iComIndex != -1)
                                {
                                    sourceDirPath = inpOstFilePath.Remove(iComIndex, (sourceDirPath.Length + 1));

                                }
                                string strDate1 = datetimeFormats[15];
                                if (sourceDirPath.Length > 0)
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1 + "/" + sourceDirPath;
                                }
                                else
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1;
                                }
                                try
                                {
                                    if (imapClient.Delimiter == ".")
                                    {
                                        destFolderPathOst = destFolderPathOst.Replace(".", ":");
                                    }

                                    if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                    {
                                        destFolderPathOst = "INBOX." + destFolderPathOst;

                                        CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                }

                            }
                            else
                            {
                                // PST and file outputs. Here the root is found with a
                                // case-sensitive search, then removed from the start of the path
                                // along with one separator. What remains is cut back to its last
                                // "/": "/data/Mail/Work/2020/a.pst" becomes "Work/2020/a.pst",
                                // then "Work/2020". A file directly in the root has no "/" left,
                                // so strSubFolder stays "a.pst".
                                strSubFolder = inputListFinRoot[listCount];

                                int iComIndex = inpOstFilePath.IndexOf((strSubFolder), StringComparison.CurrentCulture);

                                if (iComIndex != -1)
                                {
                                    strSubFolder = inpOstFilePath.Remove(0, (strSubFolder.Length + 1));

                                    iComIndex = strSubFolder.LastIndexOf(("/"), StringComparison.CurrentCulture);

                                    if (iComIndex != -1)
                                    {
                                        strSubFolder = strSubFolder.Remove(iComIndex, (strSubFolder.Length - iComIndex));

                                        // In single-PST mode the file name is added back, so each
                                        // source gets its own PST folder: "Work/2020/a.pst". Other
                                        // modes recreate "Work/2020" on disk under the
                                        // destination, and any creation error is only logged.
                                        if (iExportType == (int)EXPORTTYPE.PST && !bSelectedChcekBox1Val)
                                        {
                                            strSubFolder += "/";
                                            strSubFolder += fileNameWoExt;
                                        }
                                        else
                                        {
                                            destFolderPathOst = destFolderPathOst + "/" + strSubFolder;
                                            try
                                            {
                                                System.IO.Directory.CreateDirectory(destFolderPathOst);
                                            }
                                            catch (System.Exception e)
                                            {
                                                string error = string.Format("{0} exception caught", e);
                                                Log.WriteErrorLog(" " + error + " in VC.Thread02012");
                                            }
                                        }
                                    }

                                }
                            }
                        }

                        else
                        {

                            if (iExportType == (int)EXPORTTYPE.THUNDERBIRD)
                            {

                                string parentFolder = "";


                                System.IO.FileInfo fileInfo = new System.IO.FileInfo(inpOstFilePath);

                                string strParentFolderName = fileInfo.Name;
                                
                                if (flag12 == 1)
                                {
                                    parentFolder = strDestFilePath;
                                }
                                else
                                {
                                    parentFolder = TBProfilePath;
                                }
                                string strParentFolder = parentFolder;
                                parentFolder = parentFolder + "/" + strParentFolderName + ".sbd";
                                
                                if (!System.IO.Directory.Exists(parentFolder))
                                {
                                    System.IO.Directory.CreateDirectory(parentFolder);

                                }


                                if (System.IO.Directory.Exists(parentFolder))
                                {
                                    File.Create((strParentFolder) + "/" + strParentFolderName).Close();
                                }

                                destFolderPathOst = parentFolder;

                            }
                            else if (iExportType == (int)EXPORTTYPE.IMAP)
                            {
                                destFolderPathOst = fileNameWoExt;

                                string strDate1 = datetimeFormats[15];

                                if (destFolderPathOst.Length > 0)
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1 + "/" + destFolderPathOst;
                                }
                                else
                                {
                                    destFolderPathOst = "TalsaTix_" + strDate1;
                                }
                                try
                                {
                                    
                                    if (iIMAPLoginType == 1)
                                    {
                                        strDelimeter = imapClient.Delimiter;

                                    }
                                    if (iIMAPLoginType == 2)
                                    {
                                        char delimeterChar = imapClientMK.GetFolder(imapClientMK.PersonalNamespaces[0]).DirectorySeparator;
                                        strDelimeter = delimeterChar + "";
                                    }

                                    // Runs of spaces are collapsed by repeated replacement: "a
                                    // b" becomes "a  b", then "a b". With a "." delimiter, dots
                                    // become "-", "/" becomes "." and "INBOX." is added in front:
                                    // "P/a.pst" becomes "P/a-pst", then "P.a-pst", then
                                    // "INBOX.P.a-pst".
                                    if (bDefaultFolder == false)
                                    {
                                        int charIndx = -1;
                                        charIndx = destFolderPathOst.IndexOf("  ");
                                        while (charIndx != -1)
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace("  ", " ");
                                            charIndx = destFolderPathOst.IndexOf("  ");
                                        }
                                        if (strDelimeter == ".")
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace(".","-");
                                        }
                                        if (strDelimeter == ".")
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace("/", ".");
                                        }
                                        if (strDelimeter == ".")
                                        {
                                            destFolderPathOst = "INBOX." + destFolderPathOst;
                                        }

                                        if (iIMAPLoginType == 1 )
                                        {
                                            // If creation returns 1 and the delimiter is ".", the
                                            // code uses the first name from "MU", "MU1", "MU2" and
                                            // so on that does not exist. The counter reaches 1001
                                            // with "MU1000" as the last name checked, then stops
                                            // and keeps that name even if it exists.
                                            if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                            {
                                                if (imapClient.Delimiter == ".")
                                                {
                                                    
                                                    destFolderPathOst = "MU";
                                                    int i = 1;
                                                    while (imapClient.ExistFolder(destFolderPathOst))
                                                    {
                                                        if (i > 1000)
                                                        {
                                                            break;
                                                        }
                                                        destFolderPathOst = "MU" + i;
                                                        i++;
                                                    }

                                                    CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                                }
                                                
                                            }
                                        }
                                        
                                        if (iIMAPLoginType == 2)
                                        {
                                            // This is the MailKit version. Whether a name exists
                                            // is decided by Name among the direct subfolders of
                                            // the namespace root. The result of the second
                                            // CreateMKIMAPFolder call is not used.
                                            if (CreateMKIMAPFolder(ref destFolderPathOst, imapClientMK) == 1)
                                            {
                                                // The MailKit login leaves the other client
                                                // unconnected, so its own delimiter and folders are read.
                                                if (strDelimeter == ".")
                                                {
                                                    
                                                    destFolderPathOst = "MU";
                                                    int i = 1;
                                                    while (imapClientMK.GetFolder(imapClientMK.PersonalNamespaces[0]).GetSubfolders(false).Any(f => f.Name == destFolderPathOst))
                                                    {
                                                        if (i > 1000)
                                                        {
                                                            break;
                                                        }
                                                        destFolderPathOst = "MU" + i;
                                                        i++;
                                                    }
                                                    
                                                    if (CreateMKIMAPFolder(ref destFolderPathOst, imapClientMK) == 1)
                                                    {

                                                    }
                                                }
                                                
                                            }
                                        }
                                        
                                        
                                    }
                                    else
                                    {
                                        // If bDefaultFolder is true, the destination is empty and
                                        // no folder is created.
                                        destFolderPathOst = "";
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                }

                            }
                            else if (iExportType == (int)EXPORTTYPE.GMAIL)
                            {
                                // For the other marker, GMAIL builds the name as IMAP does but
                                // only when bDefaultFolder is false. It turns dots into ":" when
                                // the delimiter is ".", collapses spaces, and retries once under
                                // "INBOX." if creation returns 1.
                                if (bDefaultFolder == false)
                                {
                                    destFolderPathOst = fileNameWoExt;

                                    string strDate1 = datetimeFormats[15];

                                    if (destFolderPathOst.Length > 0)
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1 + "/" + destFolderPathOst;
                                    }
                                    else
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1;
                                    }
                                    try
                                    {
                                        if (imapClient.Delimiter == ".")
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace(".", ":");
                                        }

                                        int charIndx = -1;
                                        charIndx = destFolderPathOst.IndexOf("  ");
                                        while (charIndx != -1)
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace("  ", " ");
                                            charIndx = destFolderPathOst.IndexOf("  ");
                                        }

                                        if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                        {
                                            destFolderPathOst = "INBOX." + destFolderPathOst;

                                            CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        string error = string.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                    }
                                }
                                else
                                {
                                    destFolderPathOst = "";
                                }

                            }
                            else if (iExportType == (int)EXPORTTYPE.YAHOO)
                            {
                                // YAHOO follows the GMAIL steps exactly for the other marker.
                                if (bDefaultFolder == false)
                                {
                                    destFolderPathOst = fileNameWoExt;

                                    string strDate1 = datetimeFormats[15];

                                    if (destFolderPathOst.Length > 0)
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1 + "/" + destFolderPathOst;
                                    }
                                    else
                                    {
                                        destFolderPathOst = "TalsaTix_" + strDate1;
                                    }
                                    try
                                    {
                                        if (imapClient.Delimiter == ".")
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace(".", ":");
                                        }
                                        int charIndx = -1;
                                        charIndx = destFolderPathOst.IndexOf("  ");
                                        while (charIndx != -1)
                                        {
                                            destFolderPathOst = destFolderPathOst.Replace("  ", " ");
                                            charIndx = destFolderPathOst.IndexOf("  ");
                                        }

                                        if (CreateIMAPFolder(ref destFolderPathOst, imapClient) == 1)
                                        {
                                            destFolderPathOst = "INBOX." + destFolderPathOst;

                                            CreateIMAPFolder(ref destFolderPathOst, imapClient);
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        string error = string.Format("{0} exception caught", e);
                                        Log.WriteErrorLog(" " + error + " in VC.Thread020401");
                                    }
                                }
                                else
                                {
                                    destFolderPathOst = "";
                                }

                            }
                            else
                            {
                                // For the other marker, PST and file outputs use the whole file
                                // name. In single-PST mode the source gets a top-level folder such
                                // as "a.pst".
                                strSubFolder = fileNameWoExt;
                            }
                        }

                        if (iExportType == (int)EXPORTTYPE.PST)
                        {

                            try
                            {
                                // A PST for each file: "<destination>/<typedFileName>.pst", where
                                // the destination is the mirrored subfolder for marker 1, for
                                // example "/out/Work/a.pst". If that file exists, "a_1.pst" is
                                // tried and so on. The display name is strDate, an underscore,
                                // then typedFileName.
                                if (bSelectedChcekBox1Val)
                                {
                                    
                                    string pstFilePath = destFolderPathOst + "/" + typedFileName + ".pst";

                                    int iOfNum = 1;

                                    while (File.Exists(pstFilePath))
                                    {
                                        pstFilePath = destFolderPathOst + "/" + typedFileName + "_" + iOfNum.ToString() + ".pst";
                                        iOfNum++;
                                    }
                                    // The previous file's store is closed before the next one
                                    // takes its place.
                                    if (pstPStore != null)
                                    {
                                        pstPStore.Dispose();
                                        pstPStore = null;
                                    }
                                    pstPStore = Aspose.Email.Storage.Pst.PersonalStorage.Create(pstFilePath, FileFormatVersion.Unicode);
                                    rootfolder = pstPStore.RootFolder;
                                    pstPStore.Store.ChangeDisplayName(strDate + "_" + typedFileName);
                                }
                                else
                                {
                                    
                                    // The path is walked one "/" at a time. At each step an
                                    // existing folder of that name is reused or a new one is
                                    // added, and rootfolder ends at the deepest level:
                                    // "Work/2020/a.pst" goes to Work, then 2020, then a.pst. Every
                                    // file starts again from the PST root, so matching paths from
                                    // different files share the same folders.
                                    string typedFolder = strSubFolder;
                                    int iSlashCount = 1;

                                    while (iSlashCount != -1)
                                    {
                                        iSlashCount = typedFolder.IndexOf(('/'));

                                        if (iSlashCount != -1)
                                        {
                                            string sub = typedFolder.Substring(0, iSlashCount);

                                            Aspose.Email.Storage.Pst.FolderInfo tempRootfolder = rootfolder.GetSubFolder(sub);

                                            if (tempRootfolder == null)
                                                rootfolder = rootfolder.AddSubFolder(sub);

                                            else
                                                rootfolder = tempRootfolder;

                                            typedFolder = typedFolder.Remove(0, iSlashCount + 1);
                                        }
                                        else
                                        {
                                            
                                            Aspose.Email.Storage.Pst.FolderInfo tempRootfolder = rootfolder.GetSubFolder(typedFolder);

                                            if (tempRootfolder == null)
                                            {
                                                rootfolder = rootfolder.AddSubFolder(typedFolder);
                                            }
                                            else
                                            {
                                                rootfolder = tempRootfolder;
                                            }
                                            break;
                                        }

                                    }                                   
                                }
                            }
                            catch (System.Exception e)
                            {
                                string error = string.Format("{0} exception caught", e);
                                Log.WriteErrorLog(" " + error + " in VC.Thread03");
                                // A failure while creating or locating the PST target skips the
                                // reading of this file; its end marks it "Failed".
                                goto FileEnd;
                            }
                        }
                        else if (iExportType != (int)EXPORTTYPE.IMAP && iExportType != (int)EXPORTTYPE.GMAIL && iExportType != (int)EXPORTTYPE.YAHOO && iExportType != (int)EXPORTTYPE.AOL && iExportType != (int)EXPORTTYPE.GODADDY && iExportType != (int)EXPORTTYPE.THUNDERBIRD)
                        {
                            // OLM example: with strDestFilePath "/out" and destFolderPathOst
                            // "/out/Work", Substring leaves "/Work" and the staging folder is
                            // "/out/Local/<messages folder>/Work/a.pst". A destination shorter
                            // than strDestFilePath makes Substring throw. That error is logged and
                            // the destination is left unchanged.
                            if (iExportType == (int)EXPORTTYPE.OLM)
                            {


                                try
                                {
                                    string destFolderPath = "";


                                    // OLM output is staged in the run folder's "Local/com.microsoft.__Messages"
                                    // tree (a source found in a sub-folder under its relative path) and
                                    // packed after the loop. A suffix _1, _2 keeps same-named sources apart.
                                    destFolderPath = strDestFilePath + "/Local/com.microsoft.__Messages" + destFolderPathOst.Substring(strDestFilePath.Length) + "/" + fileNameWoExt;
                                    int i = 1;
                                    string destFolderPath1;

                                    {
                                        destFolderPath1 = destFolderPath;
                                        // If the folder already exists, "_1", "_2" and so on are
                                        // tried: with "/out/Work/a.pst" taken, the next try is
                                        // "/out/Work/a.pst_1".
                                        while (System.IO.Directory.Exists(destFolderPath))
                                        {
                                            destFolderPath = destFolderPath1 + "_" + i;
                                            i++;
                                        }
                                        System.IO.Directory.CreateDirectory(destFolderPath);
                                    }
                                    
                                    destFolderPathOst = destFolderPath;

                                    
                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread04-0");
                                }
                            }
                            else
                            {

                                try
                                {
                                    string destFolderPath = "";


                                    destFolderPath = destFolderPathOst + "/" + fileNameWoExt;
                                    int i = 1;
                                    string destFolderPath1;

                                    {
                                        destFolderPath1 = destFolderPath;
                                        while (System.IO.Directory.Exists(destFolderPath))
                                        {
                                            destFolderPath = destFolderPath1 + "_" + i;
                                            i++;
                                        }
                                        System.IO.Directory.CreateDirectory(destFolderPath);
                                    }

                                    destFolderPathOst = destFolderPath;


                                }
                                catch (System.Exception e)
                                {
                                    string error = string.Format("{0} exception caught", e);
                                    Log.WriteErrorLog(" " + error + " in VC.Thread04");
                                }
                            }

                        }
                        
                        try
                        {
                            Aspose.Email.Storage.Pst.PersonalStorage oReadPersonSt = null;

                            // The source is opened before any count slot is inserted. If FromFile
                            // throws, the inserts below do not happen, the error is logged under
                            // Thread05001, and FileEnd marks the file "Failed".
                            oReadPersonSt = Aspose.Email.Storage.Pst.PersonalStorage.FromFile(inpOstFilePath, false);

                            Aspose.Email.Storage.Pst.FolderInfo fInfoReadRoot = oReadPersonSt.RootFolder;

                            // The write folder is saved in folderInfo_WriteBkp before the read
                            // starts.
                            folderInfo_WriteBkp = rootfolder;

                            // The per-file counters are reset, and zero slots are then inserted at
                            // listCount in the four count lists. FileEnd checks for these slots to
                            // decide whether the file failed.
                            iTotMailConverted = 0;
                            iTotContactConverted = 0;
                            iTotCalendarConverted = 0;

                            TotEmailCountList.Insert(listCount, iTotMailConverted);
                            TotContactCountList.Insert(listCount, iTotContactConverted);
                            TotCalendarCountList.Insert(listCount, iTotCalendarConverted);

                            TotOtherCountList.Insert(listCount, 0);

                            iCurFoldersCountInOST = 0;
                            iTotEmailInSourceFile = 0;
                            iTotContactInSourceFile = 0;
                            iTotCalendarInSourceFile = 0;

                            // ReadFolderStructure receives the export type, the source root, the
                            // target PST and folder, the destination name, the selected folders,
                            // the open source store, the file index, the marker and the run-wide
                            // mbox writer by ref. If it throws, Dispose on the source is skipped
                            // and the Thread05001 handler logs the error.
                            ReadFolderStructure(iExportType, fInfoReadRoot, pstPStore, rootfolder,
                                destFolderPathOst, "", "", selectedFoldersListForCurrentFile, oReadPersonSt,
                                listCount, isOST, ref mboxrdStorageWriter);
                            oReadPersonSt.Dispose();

                            try
                            {
                                // For ICS, the calendar text in the file named by strPrevPath is
                                // closed by appending END:VCALENDAR. strPrevPath is then cleared
                                // so the next source starts a new file.
                                if (iExportType == (int)EXPORTTYPE.ICS)
                                {
                                    if (strPrevPath.Length > 0 && System.IO.File.Exists(strPrevPath))
                                    {
                                        System.IO.File.AppendAllText(strPrevPath, "END:VCALENDAR");

                                    }
                                    strPrevPath = "";
                                }
                            }
                            catch (System.Exception e)
                            {
                                string error = string.Format("{0} exception caught", e);
                                Log.WriteErrorLog(" " + error + " in VC.Thread05");
                            }

                            // FileProgress = share × files done: with 3 files, 33 × 2 gives 66
                            // after the second file.
                            FileProgress = ProgressValue * iFileCountForDispaly;

                        }
                        catch (System.Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread05001");
                        }

                    // FileEnd is reached after a normal read, after a read error has been caught,
                    // or through goto when a destination could not be prepared.
                    FileEnd:
                        listCount++;
                        // "aborted" here means StopFlag was set by the time this file finished.
                        // The loop then stops at the check at its top.
                        if (StopFlag == true)
                            ExportedStatusList[iFileCount] = "aborted";
                        else
                            ExportedStatusList[iFileCount] = "Complete";

                        // If the slot at iFileCount is missing, the read never reached the
                        // inserts. This happens when goto skipped the read or FromFile threw. Zero
                        // counts are inserted for the file and its status becomes "Failed".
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
                        
                        
                        // The three calls are queued to the main thread in this order and run in
                        // that order.
                        BeginInvokeOnMainThread(() =>
                        {
                            HideFirstProgressBar();
                        });
                        BeginInvokeOnMainThread(() =>
                        {
                            UpdateExportStatus();
                        });
                         BeginInvokeOnMainThread(() =>
                         {
                             UpdateProgressBar();
                         });
                         
                        // These are logged as "done/total" pairs. The per-file totals in the
                        // source were set by the read above.
                        Log.WriteLog("Total Folders Processed :" + iCurFoldersCountInOST + "/" + TotFolderCountList[iFileCount]);
                        Log.WriteLog("Total Messages Converted : " + TotEmailCountList[iFileCount] + "/" + iTotEmailInSourceFile);
                        Log.WriteLog("Total Contacts Converted : " + TotContactCountList[iFileCount] + "/" + iTotContactInSourceFile);
                        Log.WriteLog("Total Calendar entries Converted : " + TotCalendarCountList[iFileCount] + "/" + iTotCalendarInSourceFile);
                        Log.WriteLog("\n");

                        // IMAP-type exports log the address and the folder name. THUNDERBIRD is
                        // not in this list, so it logs strDestFilePath, which setup pointed at the
                        // .sbd folder.
                        if (iExportType == (int)EXPORTTYPE.IMAP || iExportType == (int)EXPORTTYPE.GMAIL || iExportType == (int)EXPORTTYPE.YAHOO || iExportType == (int)EXPORTTYPE.AOL || iExportType == (int)EXPORTTYPE.GODADDY)
                        {

                            Log.WriteLog("Destination Path :" + IMAPEmail + "/" + destFolderPathOst);
                        }
                        else
                        {
                            Log.WriteLog("Destination Path :" + strDestFilePath);
                        }
                        Log.WriteLog("\n");
                        iFileCount++;
                        // A separator line is written only if more files follow.
                        if (iFileCount < inputFileCount)
                        {
                            Log.WriteLog("----------------------------------------------");
                        }
                        try
                        {
                            // The per-file mbox stream is closed and then its writer is disposed.
                            // Both are set to null. A close error is logged, and the writer is
                            // disposed again.
                            if (fileStreamMBInner != null)
                            {
                                fileStreamMBInner.Close();
                                fileStreamMBInner = null;
                            }
                            if (mboxrdStorageWriterInner != null)
                            {
                                mboxrdStorageWriterInner.Dispose();
                                mboxrdStorageWriterInner = null;
                            }

                        }
                        catch (System.Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread06");

                            if (mboxrdStorageWriterInner != null)
                                mboxrdStorageWriterInner.Dispose();
                        }
                        
                    }

                    // The file at emlFilePath is deleted once, after all input files are done.
                    if (File.Exists(emlFilePath))
                    {
                        File.Delete(emlFilePath);
                    }
                    if (imapClientMK != null)
                    {
                        try
                        {
                            // Disconnect(true) sends a logout before MailKit closes the
                            // connection. Any error is only logged.
                            imapClientMK.Disconnect(true);
                            imapClientMK.Dispose();
                            imapClientMK = null;
                        }
                        catch (System.Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread0601");
                        }
                    }
                    // These steps must run in this order: rename the contacts file, pack the
                    // staging tree into the archive, then delete the staging tree. A failed pack
                    // keeps "Local" and ends the run in the error path.
                    if (iExportType == (int)EXPORTTYPE.OLM)
                    {
                        try
                        {
                            // ContactsNew.xml is moved to Contacts.xml with FMove. Any failure is
                            // ignored.
                            string strFileNew = strDestFilePath + "/Local/Address Book/ContactsNew.xml";
                            string strFile = strDestFilePath + "/Local/Address Book/Contacts.xml";
                            FMove(strFileNew, strFile);
                        }
                        catch
                        { }
                        try
                        {
                            // The archive name uses a day-month-year hour-minute stamp with
                            // hyphens, so it contains no ":" characters.
                            string strFileDate = DateTime.Now.ToString("dd-MM-yyyy HH-mm");
                            string olmFileName = "Outlook for Mac Archive_" + strFileDate + ".olm";
                            string opFile = strDestFilePath + "/" + olmFileName;
                            CreateOLMFile(strDestFilePath, (opFile));
                        }
                        catch (System.Exception e)
                        {
                            string error = string.Format("{0} exception caught", e);
                            Log.WriteErrorLog(" " + error + " in VC.Thread0602");
                            throw;
                        }
                        try
                        {
                            // Deleting the staging tree is recursive, and any failure is ignored.
                            System.IO.Directory.Delete(strDestFilePath + "/" + "Local", true);
                        }
                        catch
                        { }
                    }

                    try
                    {
                        // The run-wide mbox stream and writer are closed only after every file,
                        // because each ReadFolderStructure call shared them by ref.
                        if (fileStreamMB != null)
                        {
                            fileStreamMB.Close();
                            fileStreamMB = null;
                        }
                        if (mboxrdStorageWriter != null)
                        {
                            mboxrdStorageWriter.Dispose();
                            mboxrdStorageWriter = null;
                        }
                    }
                    catch (System.Exception e)
                    {
                        string error = string.Format("{0} exception caught", e);
                        Log.WriteErrorLog(" " + error + " in VC.Thread07");
                        
                        if (mboxrdStorageWriter != null)
                            mboxrdStorageWriter.Dispose();
                    }
                    if (iExportType == (int)EXPORTTYPE.IMAP || iExportType == (int)EXPORTTYPE.GMAIL || iExportType == (int)EXPORTTYPE.YAHOO || iExportType == (int)EXPORTTYPE.AOL || iExportType == (int)EXPORTTYPE.GODADDY)
                    {
                        // When the client could not be made, MailKit did the work and there is
                        // none to dispose.
                        if (imapClient != null)
                            imapClient.Dispose();
                    }
                    // The PST is disposed after the loop. In per-file mode the variable holds only
                    // the last store created; the earlier ones were disposed as the next was made.
                    if (pstPStore != null)
                    {
                        pstPStore.Dispose();
                    }
                    if (StopFlag)
                    {
                        Log.WriteLog("Conversion aborted.");
                    }
                    else
                    {
                        Log.WriteLog("Conversion completed successfully");
                    }
                    Log.WriteLog("----------------------------------------------");

                    // The temp path is given a trailing "/" if it lacks one, before
                    // "PDS_WizardTemp" is appended.
                    string tempPath = System.IO.Path.GetTempPath();
                    if (tempPath.Substring(tempPath.Length - 1, 1) != "/")
                    {
                        tempPath += "/";
                    }
                    try
                    {
                        tempPath += "PDS_WizardTemp";
                        if (System.IO.Directory.Exists(tempPath))
                        {
                            // Only files are deleted, including those in subfolders. The folders
                            // themselves remain.
                            foreach (string tempFile in System.IO.Directory.EnumerateFiles(tempPath, "*.*", System.IO.SearchOption.AllDirectories))
                            {
                                System.IO.File.Delete(tempFile);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        string error = string.Format("{0} exception caught", e);
                        Log.WriteErrorLog(" " + error + " in VC.Thread08");
                    }
                    // Posted once the temporary files are gone, so that the next Export
                    // rebuilds them after this run's clean-up.
                    BeginInvokeOnMainThread(() =>
                    {
                        OnExportComplete();
                    });
                }
                catch (System.Exception eRead)
                {
                    // This handler covers everything after setup, including a rethrown OLM packing
                    // failure. It queues OnExportCompleteInCaseOfError and then logs under
                    // Thread09.
                    BeginInvokeOnMainThread(() =>
                    {
                        OnExportCompleteInCaseOfError();
                    });
                    string error = string.Format("{0} exception caught", eRead);
                    Log.WriteErrorLog(" " + error + " in VC.Thread09");
                }
            }
            catch (System.Exception e)
            {
                // The outermost handler mostly catches failures in GetExportTypeString or
                // ThreadInitializaion. It hides the progress bar and calls OnExportComplete, not
                // the error version.
                BeginInvokeOnMainThread(() =>
                {
                    HideFirstProgressBar();
                });
                BeginInvokeOnMainThread(() =>
                {
                    OnExportComplete();
                });
                string error = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + error + " in VC.Thread10");
            }
        }
    }
}
