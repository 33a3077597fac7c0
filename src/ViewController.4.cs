/*
 * Walks one folder of an Outlook storage file and then its subfolders recursively, and exports the
 * items of each selected folder in the form picked by iSavingType. The targets are another
 * PersonalStorage, single MSG, EML, EMLX, MHT, HTML, PDF, DOC, TXT, XML, ICS or VCF files, mbox
 * files, CSV tables, or appends to an IMAP server. Each call first works out the folder's
 * destination from its display name: a subfolder of folderInfo_Write, a directory under
 * folderPath, or an IMAP folder. It then reads the folder's contents 50 at a time, turns each
 * entry into a MapiMessage and a MailMessage, and hands both to the branch for the chosen type.
 * Counters, status strings and StopFlag live in fields of the partial class, are shown through
 * BeginInvokeOnMainThread, and are passed down with the derived destination so children nest under
 * their parent; GetPathSegmentName turns a display name into one path segment for the file types.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ComponentModel;

using Foundation;
using AppKit;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Mapi;
using Aspose.Email.Calendar;
using Aspose.Email.Exchange;
using Aspose.Email;
using NReco.Csv;
using System.Xml.Serialization;
using System.Security.Principal;
using global::Aspose.Email.Mime;

using CoreGraphics;
using System.Net.Sockets;
using MailKit.Net.Imap;
using Aspose.Email.Clients.Imap;
using MailKit.Net.Smtp;
using MailKit;
using MimeKit;
using System.Security.Cryptography.X509Certificates;
using MimeKit.Cryptography;
using MailKit.Security;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Filespec;
using iText.Layout;

namespace MacMBoxExport

{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Items are extracted through pst, and the recursive calls below pass pst for both storage
		/// parameters. strTreePath is the slash-separated path that is matched against
		/// ListSelectedPath. strCurrentFolder collects display names so the tree can be rebuilt in
		/// a target store, and fileIndex picks the per-file entries of the count lists.
		/// mboxrdStorageWriterTBFile is only passed on by reference to the children.
		/// </summary>
		public void ReadFolderStructure(int iSavingType,FolderInfo folderInfo,PersonalStorage pst1,FolderInfo folderInfo_Write,string folderPath, string strTreePath, string strCurrentFolder,List<string> ListSelectedPath ,PersonalStorage pst , int fileIndex,int iFileFlag,ref MboxrdStorageWriter mboxrdStorageWriterTBFile){

		// Everything below runs inside this try. An unexpected error in one folder is logged as
		// RFS.081, and the caller's subfolder loop then moves on to the next sibling.
		try {
			
				// Contact folders are processed only for saving types 0, 7, 8 and 19. Returning
				// here also skips the folder's subfolders, because the recursion happens at the
				// end of this method. For example, type 1 leaves a contact folder and everything
				// below it untouched.
				if (folderInfo.ContainerClass == "IPF.Contact" && iSavingType != 8 && iSavingType != 7 && (iSavingType != 0) && (iSavingType != 19)) {
					return;
				}
				// Appointment folders go on only for types 0, 7, 9 and 19. Any other type returns
				// here and skips the whole subtree in the same way.
				if (folderInfo.ContainerClass == "IPF.Appointment" && iSavingType != 9 && iSavingType != 7 && (iSavingType != 0) && (iSavingType != 19)) {
					return;
				}

				string strIMAPFolderNew = string.Empty;
				// These counts belong to one call. So the 25-item limit for product type 1 and the
				// summary logged near the end both apply folder by folder, not to the whole file.
				int iItemCount = 0;
				int iContactCount = 0;
				int iCalendarCount = 0;
				int iMailCount = 0;
				string strCalendarPath = string.Empty;
				bool bICSApp = false;
				// Writer for saving type 4. It is opened below once for each exported folder and
				// disposed after that folder's pages are read.
				MboxrdStorageWriter mboxrdStorageWriterTB = null;
				// Writer for saving type 14. It writes through fsA into an mbox file that sits
				// next to the folder's .sbd directory, and both are closed at the very end of the
				// call, after the subfolders.
				MboxrdStorageWriter mboxrdStorageWriterTB1 = null;
				FileStream fsA = null;
				// Folder Tree Code
				string strCFName = "";
				try {

					// A folder with an empty display name is named Root. If reading the name
					// throws, the call ends and nothing in this folder or below it is exported.
					strCFName = folderInfo.DisplayName;
					if (strCFName.Length == 0) {
						strCFName = "Root";
					}

				}catch(Exception e){
					var message = String.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + message + " RFS.001");
					return;
				}

				try {
					// BeginInvokeOnMainThread only queues these UI calls, so the walk goes on
					// without waiting for them. A failure here is logged and the folder is still
					// processed.
					BeginInvokeOnMainThread (() => {
						HideFirstProgressBar(); // Don't Remove this Code
					});
					BeginInvokeOnMainThread (() => {
						UpdateExportStatus(); // Don't Remove this Code
					});
				} catch(Exception e){
					var message = String.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + message + " RFS.002");
				}

				try {

					// strCurrentFolder is a value parameter, so the added name is seen only by
					// this call and the children it passes it to. Example: the top call turns an
					// empty string into Root, and a child named Inbox then receives Root and
					// builds Root/Inbox.
					if (strCurrentFolder.Length > 0) {
						strCurrentFolder += '/';
					}
					strCurrentFolder += strCFName;

					// Added For Folder Scanning
						if (strTreePath.Length <= 0) {
							strTreePath = strCFName;
						}

						Tab4FolderStatusUpdateStr= strTreePath ;
					// iCurFoldersCountInOST is a field that grows for every visited folder,
					// selected or not. It is shown against the folder total stored for this file,
					// for example 7/42.
					iCurFoldersCountInOST++;
					Tab4FolderCountStatusUpdateStr=iCurFoldersCountInOST.ToString() + "/"+TotFolderCountList[fileIndex].ToString();
				} catch(Exception e){
					var message = String.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + message + " RFS.003");
				}
					// End

				// Folder Tree Code
				iMailCount = 0;
				iCalendarCount = 0;
				iContactCount = 0;
				try{
					BeginInvokeOnMainThread (() => {
						Tab4FolderStatusUpdate ();
					});

				// Folders whose name contains sync issues, in any letter case, are left out of the
				// log here. They are also left out of item export by the exact-match test further
				// down, and out of the closing summary.
				if (!folderInfo.DisplayName.ToLower ().Contains ("sync issues")) {
					Log.WriteLog ("Folder: " + strTreePath);
				}

					BeginInvokeOnMainThread (() => {
						HideFirstProgressBar ();
					});
					
				}catch(Exception e){
					var message = String.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + message + " RFS.004");
				}
				// code finish


				// Added For Folder Scannig 
				bool bSelectedChcekBox=false;
				try{
					
					// A folder counts as on the way to a selection when any selected path contains
					// its tree path as a case-insensitive substring. With Root/Inbox/Work
					// selected, both Root and Root/Inbox match, so their destination folders or
					// directories are created to hold Work. Their own items are exported only if
					// the exact test further down also matches.
					for (int p = 0; p < ListSelectedPath.Count; p++) {
						bSelectedChcekBox = ListSelectedPath[p].ToLower().Contains (strTreePath.ToLower());
						if (bSelectedChcekBox == true) {
							break;
						}
					}

				}catch(Exception e){
					var message = String.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + message + " RFS.005");
					// If the test throws, the structure for this folder is created anyway, so a
					// selected descendant still has a place to go.
					bSelectedChcekBox = true;
				}
				// End 

				if (iSavingType == 0) {
					// added for Folder Scanning

					if (bSelectedChcekBox == true) {
						
						// When bSelectedChcekBox1Val is set, the destination is rebuilt from
						// folderInfo_WriteBkp along the whole strCurrentFolder path. Otherwise one
						// level is added under the folderInfo_Write received from the parent.
						if (bSelectedChcekBox1Val == true) {
							try {
								// Starting again from the stored root means the folderInfo_Write
								// passed by the caller is not used in this mode. Each level is
								// looked up, or created, by name from the top.
								folderInfo_Write = folderInfo_WriteBkp;
								String strFolderName1 = string.Empty;
								string strS = strCurrentFolder;
								int count1 = 1;
								// Walks strCurrentFolder one segment at a time. Example for
								// Root/Inbox/Work: the first slash is at index 4, so Root is found
								// or added and strS becomes Inbox/Work. Then Inbox is handled the
								// same way. Work has no slash left, so it is handled as the last
								// segment and the loop breaks.
								while (count1 != -1) {
									count1 = strS.IndexOf ('/');
									if (count1 != -1) {
										string strThisPSTPath = strS.Substring (0, count1);
										FolderInfo svrDirFolder = folderInfo_Write.GetSubFolder (strThisPSTPath);
										if (svrDirFolder == null) {
											// Middle segments are created with the default folder
											// class. Only the final segment gets the contact or
											// appointment class below.
											folderInfo_Write = folderInfo_Write.AddSubFolder (strThisPSTPath);
										} else {
											folderInfo_Write = svrDirFolder;
										}
										strS = strS.Remove (0, count1 + 1);
									} else {
										FolderInfo svrDirFolder = folderInfo_Write.GetSubFolder (strS);
										if (svrDirFolder == null) {
											// IndexOf equal to 0 means the class starts with
											// IPF.Contact, so any class that begins with that text
											// gets a contact folder. Appointments need an exact
											// match.
											if (folderInfo.ContainerClass.IndexOf ("IPF.Contact", 0, StringComparison.CurrentCulture) == 0) {
												folderInfo_Write = folderInfo_Write.AddSubFolder (strS, "IPF.Contact");
											} else if (folderInfo.ContainerClass == "IPF.Appointment") {
												folderInfo_Write = folderInfo_Write.AddSubFolder (strS, "IPF.Appointment");
											} else {
												folderInfo_Write = folderInfo_Write.AddSubFolder (strS);
											}
										} else {
											folderInfo_Write = svrDirFolder;
										}
										break;
									}
								}							
							} catch (Exception ex) {
								var message = String.Format ("{0} exception caught", ex);
								Log.WriteErrorLog (" " + message + " RFS.006");
								// Returning here skips both this folder's items and its
								// subfolders.
								return;
							}							
						} else {
							
							try{
								if (folderInfo.ContainerClass.IndexOf ("IPF.Contact", 0, StringComparison.CurrentCulture) == 0) {
									
									// An existing subfolder with the same name is reused rather
									// than adding a second one. So two source folders with equal
									// names under one parent share one destination folder.
									FolderInfo svrFolder = folderInfo_Write.GetSubFolder(strCFName);
									if(svrFolder==null)
									{
										svrFolder = folderInfo_Write.AddSubFolder (strCFName, "IPF.Contact");
										// folderInfo_Write now points at this folder's
										// destination. That value is passed to the recursive
										// calls, so the children are created inside it.
										folderInfo_Write  = svrFolder;
									}
									else
									{
										folderInfo_Write = svrFolder;
									}
								} else if (folderInfo.ContainerClass == "IPF.Appointment") {
									
									FolderInfo svrFolder = folderInfo_Write.GetSubFolder(strCFName);
									if(svrFolder==null)
									{
										svrFolder = folderInfo_Write.AddSubFolder (strCFName, "IPF.Appointment");
										folderInfo_Write = svrFolder;
									}
									else
									{
										folderInfo_Write = svrFolder;
									}
								} else {
									
									FolderInfo  svrFolder = folderInfo_Write.GetSubFolder(strCFName);
									if(svrFolder==null)
									{
										svrFolder = folderInfo_Write.AddSubFolder (strCFName);
										folderInfo_Write  = svrFolder;
									}
									else
									{
										folderInfo_Write = svrFolder;
									}


								}
							}catch(Exception e){
								var message = String.Format ("{0} exception caught", e);
								Log.WriteErrorLog (" " + message + " RFS.007");
								// A failure while creating the destination folder skips this
								// folder and its whole subtree.
								return;
							}
						
						}
					}

				} 
				else {
					try {
						
						// Types 16, 10 and 12 keep the raw display name because they build IMAP
						// folder names. The other types pass it through GetPathSegmentName, so a
						// name cannot add or climb directory levels.
						string strSavPath = strCFName;
						if (iSavingType != 16 && iSavingType != 10 && iSavingType != 12) {
							strSavPath = GetPathSegmentName (strSavPath);
						}
						// folderPath grows before the selection test. A folder that is on the way
						// to no selection still adds its segment to its children's paths, even
						// though no directory is made for it.
						folderPath += '/';
						folderPath += strSavPath;
						if (bSelectedChcekBox == true) {


							// Type 16 turns the path into an IMAP folder name. Login type 1
							// creates it through imapClient and CreateIMAPFolder, and login type 2
							// through imapClientMK and CreateMKIMAPFolder. Both receive folderPath
							// by reference and may change it.
							if (iSavingType == 16) {
								if (iIMAPLoginType == 1) {
									// Without bDefaultFolder the whole built-up path is used, so
									// the source hierarchy is recreated. With it, only this
									// folder's own name is used, which puts every folder at one
									// level.
									if (!bDefaultFolder) {
										int i1 = -1;
										// One Replace pass over four spaces leaves two, so the
										// loop repeats until no double space is left. For example,
										// a name with four spaces between a and b becomes one with
										// two spaces, then one with a single space.
										i1 = folderPath.IndexOf ("  ");
										while (i1 != -1) {
											folderPath = folderPath.Replace ("  ", " ");
											i1 = folderPath.IndexOf ("  ");
										}
										// With a dot delimiter these steps must run in this order.
										// Dots inside names become dashes first, so they are not
										// read as levels. Then slashes become dots, and finally
										// INBOX. is put in front.
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace (".", "-");
										}
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace ("/", ".");
										}
										if (strDelimeter == ".") {
											folderPath = "INBOX." + folderPath;
										}
										// Spaces become underscores for every delimiter, after the
										// other rewrites.
										folderPath = folderPath.Replace (" ", "_");
										CreateIMAPFolder (ref folderPath, imapClient);
									} else {
										// In default-folder mode the path is replaced by this
										// folder's name alone. Example with a dot delimiter for a
										// folder named My.Box followed by two spaces and A: first
										// My.Box A, then My-Box A, then INBOX.My-Box A, then
										// INBOX.My-Box_A.
										folderPath = strSavPath;
										int i1 = -1;
										i1 = folderPath.IndexOf ("  ");
										while (i1 != -1) {
											folderPath = folderPath.Replace ("  ", " ");
											i1 = folderPath.IndexOf ("  ");
										}
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace (".", "-");
										}
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace ("/", ".");
										}
										if (strDelimeter == ".") {
											folderPath = "INBOX." + folderPath;
										}
										folderPath = folderPath.Replace (" ", "_");
										CreateIMAPFolder (ref folderPath, imapClient);
									}
								}
								// Login type 2 applies the same rewrites, but creates the folder
								// through imapClientMK.
								if (iIMAPLoginType == 2) {
									if (!bDefaultFolder) {
										int i1 = -1;
										i1 = folderPath.IndexOf ("  ");
										while (i1 != -1) {
											folderPath = folderPath.Replace ("  ", " ");
											i1 = folderPath.IndexOf ("  ");
										}
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace (".", "-");
										}
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace ("/", ".");
										}
										if (strDelimeter == ".") {
											folderPath = "INBOX." + folderPath;
										}
										folderPath = folderPath.Replace (" ", "_");
										CreateMKIMAPFolder (ref folderPath, imapClientMK);
									} else {
										folderPath = strSavPath;
										int i1 = -1;
										i1 = folderPath.IndexOf ("  ");
										while (i1 != -1) {
											folderPath = folderPath.Replace ("  ", " ");
											i1 = folderPath.IndexOf ("  ");
										}
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace (".", "-");
										}
										if (strDelimeter == ".") {
											folderPath = folderPath.Replace ("/", ".");
										}
										if (strDelimeter == ".") {
											folderPath = "INBOX." + folderPath;
										}
										folderPath = folderPath.Replace (" ", "_");
										CreateMKIMAPFolder (ref folderPath, imapClientMK);
									}
								}
							
							} else if (iSavingType == 10) {
								// Types 10 and 12 only collapse repeated spaces. They create the
								// folder through imapClient when ExistFolder reports it missing,
								// and no delimiter rewrite is done for them.
								if (!bDefaultFolder) {
									int i1 = -1;
									i1 = folderPath.IndexOf ("  ");
									while (i1 != -1) {
										folderPath = folderPath.Replace ("  ", " ");
										i1 = folderPath.IndexOf ("  ");
									}
									if (!imapClient.ExistFolder (folderPath)) {
										imapClient.CreateFolder (folderPath);
									}
								} else {
									folderPath = strSavPath;
									int i1 = -1;
									i1 = folderPath.IndexOf ("  ");
									while (i1 != -1) {
										folderPath = folderPath.Replace ("  ", " ");
										i1 = folderPath.IndexOf ("  ");
									}
									if (!imapClient.ExistFolder (folderPath)) {
										imapClient.CreateFolder (folderPath);
									}
								}

							} else if (iSavingType == 12) {
								if (!bDefaultFolder) {
									int i1 = -1;
									i1 = folderPath.IndexOf ("  ");
									while (i1 != -1) {
										folderPath = folderPath.Replace ("  ", " ");
										i1 = folderPath.IndexOf ("  ");
									}
									if (!imapClient.ExistFolder (folderPath)) {
										imapClient.CreateFolder (folderPath);
									}
								} else {
									folderPath = strSavPath;
									int i1 = -1;
									i1 = folderPath.IndexOf ("  ");
									while (i1 != -1) {
										folderPath = folderPath.Replace ("  ", " ");
										i1 = folderPath.IndexOf ("  ");
									}
									if (!imapClient.ExistFolder (folderPath)) {
										imapClient.CreateFolder (folderPath);
									}
								}
							} else if (iSavingType == 14) {
								string str;
								try {
									// Type 14 lays the tree out as mbox files with matching .sbd
									// directories. A folder's messages go into a file at
									// folderPath, and its children are placed inside
									// folderPath.sbd. Example: .../Inbox is the mbox file, and
									// .../Inbox.sbd holds Work and Work.sbd.
									str = folderPath + ".sbd";
									if (!Directory.Exists (str)) {
										Directory.CreateDirectory (str);
									}
									if (Directory.Exists (str)) {
										// The writer is opened only when no file exists at that
										// path yet. fsA keeps the stream so it can be closed at
										// the end of the call.
										if (!File.Exists (folderPath)) {
											try {
												fsA = new FileStream (folderPath, FileMode.Create, FileAccess.Write);
												mboxrdStorageWriterTB1 = new MboxrdStorageWriter(fsA, false);
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " in RFS.00701");
												if(mboxrdStorageWriterTB1!=null){
													mboxrdStorageWriterTB1.Dispose ();
												}
												BeginInvokeOnMainThread (() => {
													MboxErrorAlert();
												});
											}
										}
										// Switching folderPath to the .sbd directory is what
										// places every child's file and directory inside it.
										folderPath = str;
									}
								}catch(Exception e){
									var message = String.Format ("{0} exception caught", e);
									Log.WriteErrorLog (" " + message + " in RFS.00702");
								}
							} else if (iSavingType == 19) {
								// For type 19, appointment folders share one directory,
								// strDestFilePath followed by _Calendar, and bICSApp tells the
								// item loop to write ICS there. Contact folders get no directory
								// here, because their items go to a fixed address book path. Other
								// folders get their own directory.
								if (folderInfo.ContainerClass == "IPF.Appointment") {
									bICSApp = true;
									strCalendarPath = strDestFilePath + "_Calendar";
									if (!Directory.Exists (strCalendarPath)) {
										Directory.CreateDirectory (strCalendarPath);
									}
								} else if (folderInfo.ContainerClass == "IPF.Contact") {
								} else {
									Directory.CreateDirectory (folderPath);
								}
							} else {
								// The remaining file types all need the directory. CreateDirectory
								// also makes any missing parents and does nothing when the
								// directory already exists.
								Directory.CreateDirectory (folderPath);
							}
						}
						} catch (Exception ex) {
						var message = String.Format ("{0} exception caught", ex);
						Log.WriteErrorLog (" " + message + " RFS.008");
							// Any failure while preparing the destination skips this folder's
							// items and its subfolders.
							return;
						}
					
				}



				// Added for Folder Scanning
				bool bSelectedChkBox = false;
				try{
					
					
					// Item export needs an exact case-insensitive match of the tree path, unlike
					// the substring test above, which only builds structure. If the matching
					// folder's name contains sync issues, the search stops with the flag still
					// false, so its items are not exported.
					for (int p = 0; p < ListSelectedPath.Count; p++) {
						if (ListSelectedPath[p].ToLower () == strTreePath.ToLower ()) {
							if (folderInfo.DisplayName.ToLower ().Contains ("sync issues")) {
								break;
							}
							bSelectedChkBox = true;
							break;
						}
					}
				}catch(Exception e){
					var message = String.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + message + " RFS.009");
					bSelectedChkBox = false;
				}
				// end

				if ((folderInfo.ContentCount > 0) && (bSelectedChkBox )) {
					try {
						// Type 4 writes one mbox file per folder, named after the last segment of
						// folderPath and placed inside the directory made above. Example:
						// .../Root/Inbox gives .../Root/Inbox/Inbox.mbox.
						if(iSavingType==4 && folderInfo.ContentCount>0)
						{
							string folderName = string.Empty;
							int intIndex = folderPath.LastIndexOf ('/');
							if (intIndex != -1) {
								folderName = folderPath.Substring (intIndex + 1);
							}
							mboxrdStorageWriterTB = new MboxrdStorageWriter(folderPath+"/"+folderName+".mbox", false); 
						}
					}catch(Exception e){
						var message = String.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + message + " RFS.010");
						// If the mbox file cannot be opened the call returns, so the type 4 branch
						// below only runs with the writer set.
						return;
					}
						
					
					// Source totals are raised by the folder's full ContentCount before export. So
					// they include items that are later skipped by filters, limits or errors.
					int ti = folderInfo.ContentCount;

					if (folderInfo.ContainerClass == "IPF.Contact") {
						iTotContactInSourceFile += ti;
					} else if (folderInfo.ContainerClass == "IPF.Appointment") {
						iTotCalendarInSourceFile += ti;
					} else {
						iTotEmailInSourceFile += ti;
					}
					int tj = 0;
					int k = 0;
					// Each exported folder gets a new name made of strIMAPFolderRoot, an
					// underscore and a running counter; a counter of 3 gives the root followed by
					// _3. Type 16 with a dot delimiter appends into this folder.
					strIMAPFolder = strIMAPFolderRoot + "_" + iIMAPFolderCount.ToString ();
					iIMAPFolderCount++;

					// bReadCon stays false until the first message of this folder creates the
					// MailKit folder. Later messages reuse folderMK.
					bool bReadCon = false;
					IMailFolder folderWriteTo = null; 
					// Pages are read until StopFlag is set or all ti entries are read. For product
					// type 1, reading also stops as soon as any one of the three per-folder counts
					// reaches 25.
					while (!(StopFlag || (tj  >= ti) || (strProductType == "1" && iMailCount >= 25) || (strProductType == "1" && iCalendarCount >= 25) || (strProductType == "1" && iContactCount >= 25))) {

						MessageInfoCollection tf = null;
						try {
							try {

								// GetContents returns up to 50 entries starting at offset tj. tf
								// is null at the start of each page and is set only on success, so
								// a throw here always ends the paging loop for this folder.
								tf = folderInfo.GetContents(tj,50);

							} catch (Exception e) {
								var message = String.Format ("{0} exception caught", e);
								Log.WriteErrorLog (" " + message + " RFS.011");
								if (tf == null) {
									break;
								}
							}
							// SkipFile is reset for each page. If it becomes true while the page
							// is processed, the rest of that page is left.
							SkipFile = false;
						foreach (MessageInfo mi in tf) {
							try {
									// These checks repeat the while condition for each item. A
									// stop request or the 25-item limit therefore takes effect in
									// the middle of a page, not only after it.
									if (StopFlag) {
										break;
									}


									if (SkipFile) {
										break;
									}
									if (strProductType == "1" && iMailCount >= 25) {
										break;
									}
									if (strProductType == "1" && iCalendarCount >= 25) {
										break;
									}
									if (strProductType == "1" && iContactCount >= 25) {
										break;
									}

								// k counts every entry reached, starting at 1 for the first item,
								// including ones that are later skipped or fail. It feeds fallback
								// file names, duplicate suffixes and the k/ti progress text.
								k++;
									MapiMessage msg = null;
									MailMessage tivcmsg = null;
									try {
										// The entry is loaded as a MapiMessage and, through an
										// in-memory save, also as a MailMessage. msg serves the
										// PST target, the delivery time, the attachments and the
										// calendar or contact conversion; tivcmsg serves the file
										// and IMAP targets. The stream is rewound so Load reads
										// from the start.
										msg = pst.ExtractMessage (mi);


										MemoryStream msmsg = new MemoryStream ();
										msg.Save (msmsg);
										msmsg.Position = 0;
										tivcmsg = MailMessage.Load (msmsg);


										// T31C7 drops items that have attachments, and T31C8 drops
										// items that have none. Both skip after k was counted but
										// before any converted count.
										if (T31C7 == true && msg.Attachments.Count > 0) {
											continue;
										}

										if (T31C8 == true && msg.Attachments.Count <= 0) {
											continue;
										}


										int iEmlAppointment = 0;

										// An attachment with MIME type message/rfc822 marks the
										// item as a wrapper around another message.
										foreach (MapiAttachment ivcAtt in msg.Attachments) {
											try {
											if (ivcAtt.MimeTag.ToLower () == "message/rfc822") {
												iEmlAppointment = 1;
												break;
											}
												} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.011-0112");
												}
										}

										// Attached messages are unpacked through a scratch
										// directory under the system temp path. Its top-level
										// files are deleted each time, so nothing left from an
										// earlier item is read back.
										if (iEmlAppointment == 1) {
											string destPath = Path.GetTempPath ();
											try {
												// Adds a separator only when the temp path has no
												// trailing slash.
												if (destPath.Substring (destPath.Length - 1, 1) != "/") {
													destPath += "/";
												}

												destPath += "TalsaTix/eml";
												if (!Directory.Exists (destPath)) {
													Directory.CreateDirectory (destPath);
												}else{
													foreach (var filePath in Directory.EnumerateFiles(destPath, "*.*", SearchOption.TopDirectoryOnly))
													{
														File.Delete(filePath);
													}
												}
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.011-01");

											}

											try {
												// The attachment named after the subject plus .eml,
												// or after the subject with slashes replaced by
												// underscores plus .eml, is saved, reloaded and
												// converted back to a MapiMessage. It then replaces
												// both msg and tivcmsg, so the inner message is
												// exported instead of the wrapper. The first match
												// ends the loop; if the save leaves no file, the
												// wrapper is kept.
												foreach (Aspose.Email.Attachment tivcA in tivcmsg.Attachments) {
													if (tivcA.Name == tivcmsg.Subject + ".eml") {
														string destFilePath = destPath + "/" + tivcA.Name;
														tivcA.Save (destFilePath);
														if (System.IO.File.Exists (destFilePath) == false) {
															break;
														}
														tivcmsg = MailMessage.Load (destFilePath);
														msg = MapiMessage.FromMailMessage (tivcmsg, MapiConversionOptions.UnicodeFormat);
														System.IO.File.Delete (destFilePath);
														break;
													}
													string strSurj=tivcmsg.Subject.Replace ("/", "_");
													if (tivcA.Name == strSurj + ".eml") {
														string destFilePath = destPath + "/" + tivcA.Name;
														tivcA.Save (destFilePath);
														if (System.IO.File.Exists (destFilePath) == false) {
															break;
														}
														tivcmsg = MailMessage.Load (destFilePath);
														msg = MapiMessage.FromMailMessage (tivcmsg, MapiConversionOptions.UnicodeFormat);
														System.IO.File.Delete (destFilePath);
														break;
													}
												}
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.011-02");
											}
										}



									} catch (Exception e) {
										var message = String.Format ("{0} exception caught", e);
										Log.WriteErrorLog (" " + message + " RFS.012");
										// Any failure while loading the item skips it. The item
										// has already been counted in k.
										continue;
									}

									bool bTF;

									bTF = true;
									// When T31C is set, CheckMessageSave decides from sender,
									// recipients, subject and date whether the item is exported. A
									// false result skips the item without counting it.
									if (T31C == true) {
										bTF = CheckMessageSave (tivcmsg.From.ToString (), tivcmsg.To.ToString (), tivcmsg.Subject.ToString (), tivcmsg.Date);
									}
									if (bTF == true) {
										if (iSavingType == 0) {
											try {
												// Type 0 adds the MAPI form directly to the
												// destination store folder chosen above.
												folderInfo_Write.AddMessage (msg);

												// In the branches that count items, a successful
												// export raises three counters for the item's
												// category. These are the local count used for the
												// limit and the summary, the running total field,
												// and this file's entry in the per-file list. The
												// status text carries a category prefix and the
												// subject.
												if (folderInfo.ContainerClass == "IPF.Contact") {
													iContactCount++;
													iTotContactConverted++;
													TotContactCountList [fileIndex] = iTotContactConverted;
													Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
												} else if (folderInfo.ContainerClass == "IPF.Appointment") {
													iCalendarCount++;
													iTotCalendarConverted++;
													TotCalendarCountList [fileIndex] = iTotCalendarConverted;
													Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
												} else {
													iMailCount++;
													iTotMailConverted++;
													TotEmailCountList [fileIndex] = iTotMailConverted;
													Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
												}
												iItemCount++;
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.013");
												continue;
											}
										} else if (iSavingType == 3) {

											string fileName1 = string.Empty;
											string desFilePath1 = string.Empty;


											try {
												// File names follow one pattern in the file branches
												// below. GetSavingName gives a base, and an existing
												// file adds _k, so Report.msg becomes Report_7.msg
												// for k = 7. A path over 250 characters is cut to
												// 250, given the extension again, then suffixed _0,
												// _1 and so on until the name is free.
												fileName1 = GetSavingName (msg, tivcmsg, k);
												desFilePath1 = (folderPath + "/" + fileName1 + ".msg");


												if (File.Exists (desFilePath1)) {
													desFilePath1 = string.Empty;
													desFilePath1 = (folderPath + "/" + fileName1 + "_" + k.ToString () + ".msg");
												}
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.014");
												continue;
											}
											try {
												int ivmi = 0;
												if (desFilePath1.Length > 250) {
													string strName = "";
													// Remove keeps only the first 250 characters of the
													// whole path, so the old extension is cut off as
													// well. A 300-character path therefore ends up as
													// 250 characters plus .msg.
													strName = desFilePath1.Remove (250, desFilePath1.Length - 250);
													desFilePath1 = strName;
													desFilePath1 += ".msg";
													ivmi = 0;
													while (File.Exists (desFilePath1)) {
														desFilePath1 = strName + "_" + ivmi.ToString () + ".msg";
														ivmi++;
													}
												}
												// Creating and then deleting an empty file checks
												// that the name can be written. If the file could
												// not be created, the plain fallback k.msg is used
												// instead.
												FileStream fs1 = File.Create (desFilePath1);
												fs1.Close ();
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.015");
											}

											if (File.Exists (desFilePath1)) {
												File.Delete (desFilePath1);
											} else {
												desFilePath1 = (folderPath + "/" + k.ToString () + ".msg");
											}

											try {
												// The message is saved as a Unicode MSG with
												// PreserveOriginalDates set on the save options.
												MsgSaveOptions msgSaveOptions = new MsgSaveOptions (MailMessageSaveType.OutlookMessageFormatUnicode);	
												msgSaveOptions.PreserveOriginalDates = true;
												tivcmsg.Save (desFilePath1, msgSaveOptions);
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.016");
												// A failed save skips the item without counting it.
												continue;
											}
											try {
												if (folderInfo.ContainerClass == "IPF.Contact") {
													iContactCount++;
													iTotContactConverted++;
													TotContactCountList [fileIndex] = iTotContactConverted;
													Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
												} else if (folderInfo.ContainerClass == "IPF.Appointment") {
													iCalendarCount++;
													iTotCalendarConverted++;
													TotCalendarCountList [fileIndex] = iTotCalendarConverted;
													Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
												} else {
													iMailCount++;
													iTotMailConverted++;
													TotEmailCountList [fileIndex] = iTotMailConverted;
													Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
												}
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.017");
												continue;
											}

											iItemCount++;

										}
										else if ( (iSavingType == 5) || (iSavingType == 6) ) {

											if (iSavingType == 6) {

												string fileName1 = string.Empty;
												string desFilePath1 = string.Empty;

												try {
													fileName1 = GetSavingName (msg, tivcmsg, k);
													desFilePath1 = (folderPath + "/" + fileName1 + ".mht");


													if (File.Exists (desFilePath1)) {
														desFilePath1 = string.Empty;
														desFilePath1 = (folderPath + "/" + fileName1 + "_" + k.ToString () + ".mht");
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.018");
													continue;
												}
												try {
													int ivmi = 0;
													if (desFilePath1.Length > 250) {
														string strName = "";
														strName = desFilePath1.Remove (250, desFilePath1.Length - 250);
														desFilePath1 = strName;
														desFilePath1 += ".mht";
														ivmi = 0;
														while (File.Exists (desFilePath1)) {
															desFilePath1 = strName + "_" + ivmi.ToString () + ".mht";
															ivmi++;
														}
													}
													FileStream fs1 = File.Create (desFilePath1);
													fs1.Close ();
												}catch(Exception e){
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.019");
												}
												if (File.Exists (desFilePath1)) {
													File.Delete (desFilePath1);
												} else {
													desFilePath1 = (folderPath + "/" + k.ToString () + ".mht");
												}

												try {
													// The body encoding is set to UTF-8 before the MHTML
													// save.
													tivcmsg.BodyEncoding = Encoding.UTF8;


													tivcmsg.Save (desFilePath1, SaveOptions.DefaultMhtml);
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.020");
													continue;
												}
												try {

													if (folderInfo.ContainerClass == "IPF.Contact") {
														iContactCount++;
														iTotContactConverted++;
														TotContactCountList [fileIndex] = iTotContactConverted;
														Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
													} else if (folderInfo.ContainerClass == "IPF.Appointment") {
														iCalendarCount++;
														iTotCalendarConverted++;
														TotCalendarCountList [fileIndex] = iTotCalendarConverted;
														Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
													} else {
														iMailCount++;
														iTotMailConverted++;
														TotEmailCountList [fileIndex] = iTotMailConverted;
														Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
													}
												}catch(Exception e){
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.021");
												}
												iItemCount++;

											} else {

												try{

												string fileName1 = string.Empty;
												string desFilePath2 = string.Empty;

												// Type 5 produces an HTML file with a header block,
												// and saves the attachments beside it.
												string strKSystemWPath = folderPath;

											try {
												fileName1 = GetSavingName (msg, tivcmsg, k);
												desFilePath2 = (folderPath + "/" + fileName1 + ".html");
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.022");
												continue;
											}


											try {
												// Attachments go into an Attachments directory under
												// folderPath when folderPath exists. If that
												// directory cannot be made, or folderPath is
												// missing, they go into folderPath itself.
												// strDestFilePath is used only if the check itself
												// throws.
												if (Directory.Exists (strKSystemWPath)) {
													
													strKSystemWPath += "/Attachments";
													try {
														Directory.CreateDirectory (strKSystemWPath);
													} catch (Exception exc) {
														var message = String.Format ("{0} exception caught", exc);
														Log.WriteErrorLog (" " + message + " RFS.023");
														strKSystemWPath = folderPath;
													}
												} else {
													strKSystemWPath = folderPath;
												}
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.024");
												strKSystemWPath = strDestFilePath;
											}
												try{
												if (File.Exists (desFilePath2)) {
													desFilePath2 = string.Empty;
													desFilePath2 = (folderPath + "/" + fileName1 + "_" + k.ToString () + ".html");
												}
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.025");
											}


											try {
												int ivmi = 0;
												if (desFilePath2.Length > 250) {
													string strName = "";
													strName = desFilePath2.Remove (250, desFilePath2.Length - 250);
													desFilePath2 = strName;
													desFilePath2 += ".html";
													ivmi = 0;
													while (File.Exists (desFilePath2)) {
														desFilePath2 = strName + "_" + ivmi.ToString () + ".html";
														ivmi++;
													}
												}
												FileStream fs1 = File.Create (desFilePath2);
													fs1.Close ();
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.026");
											}
												try{
											if (File.Exists (desFilePath2)) {
												File.Delete (desFilePath2);
											} else {
												desFilePath2 = (folderPath + "/" + k.ToString () + ".html");
											}
												}catch(Exception e){
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.027");
												}
											string dFilepath2 = System.Convert.ToString (desFilePath2);


											try {
												try {
													tivcmsg.BodyEncoding = System.Text.Encoding.UTF8;

													// The library writes the message as HTML first. The
													// file is read back and rewritten below with a
													// header in front.
													tivcmsg.Save (dFilepath2, SaveOptions.DefaultHtml);
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.028");
													continue;
												}
												byte[] NotamBytes = System.IO.File.ReadAllBytes (dFilepath2);

												string strMsgDate = string.Empty;
												try {
													strMsgDate = msg.DeliveryTime.ToString ();
												} catch (Exception e) {
													strMsgDate = tivcmsg.Date.ToString ();
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.029");
												}
												string strMsgCC = string.Empty;
												try {
													if (tivcmsg.CC.Count > 0) {
														strMsgCC = tivcmsg.CC.ToString ();
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.030");
												}
												string HtmlFilesPath1 = string.Empty;
												try {
													// Attachments come from a new MapiMessage conversion
													// of tivcmsg. Each name is taken from LongFileName,
													// else DisplayName, else FileName, and added
													// unchanged to the semicolon list for the header.
													// Characters such as colon, slash and newline are
													// then replaced before the file is saved.
													foreach (MapiAttachment outlookAttachment in MapiMessage.FromMailMessage (tivcmsg, MapiConversionOptions.UnicodeFormat).Attachments) {
														try {
                                                            string strFileName = string.Empty;
															if (outlookAttachment.LongFileName != null) {
																strFileName = outlookAttachment.LongFileName;
															} else if (outlookAttachment.DisplayName != null) {
																strFileName = outlookAttachment.DisplayName;
															} else if(outlookAttachment.FileName!=null)
                                                                {
																strFileName = outlookAttachment.FileName;
															}

															if (strFileName.Length > 0) {
																HtmlFilesPath1 += strFileName;
																HtmlFilesPath1 += ";";
															}
															strFileName.Trim ();
															strFileName = strFileName.Replace (':', '_');
															strFileName = strFileName.Replace ('*', '_');
															strFileName = strFileName.Replace ('?', '_');
															strFileName = strFileName.Replace ('>', '_');
															strFileName = strFileName.Replace ('<', '_');
															strFileName = strFileName.Replace ('|', '_');
															strFileName = strFileName.Replace ('"', '_');
															strFileName = strFileName.Replace ('\\', '_');
															strFileName = strFileName.Replace ('/', '_');
															strFileName = strFileName.Replace ('\t', '_');
															strFileName = strFileName.Replace ('\n', '_');
																string HtmlFilesPath = strKSystemWPath + "/" + strFileName;
															outlookAttachment.Save (HtmlFilesPath);
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.031");
														}
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.032");
												}


												{
													string str = string.Empty;

													string strAttachments=string.Empty;

													string strEncoding = string.Empty;
													try {
														strEncoding = "utf-8";
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.033");
													}
													// The new document declares UTF-8, which matches the
													// bytes written at the end of this block.
													str = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + strEncoding + "\"></head><body>";

													try {
														// The date line uses the MAPI delivery time, and
														// falls back to the MIME date only when the first
														// gives an empty string.
														if (msg.DeliveryTime.ToString ().Length > 0) {
															str += "<b>Date : " + msg.DeliveryTime.ToString () + "</b><br />";
														} else if (tivcmsg.Date.ToString ().Length > 0) {
															str += "<b>Date : " + tivcmsg.Date.ToString () + "</b><br />";
														}

													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.034");
													}

													try {
														if (tivcmsg.From.ToString ().Length > 0) {
															string msgFrom = tivcmsg.From.ToString ();
															// Angle brackets around addresses are removed so the
															// browser does not read them as tags.
															msgFrom = msgFrom.Replace ("<", "");
															msgFrom = msgFrom.Replace (">", "");
															str += "<b>From : " + msgFrom + "</b><br />";
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.035");
													}
													try {
														if (tivcmsg.To.ToString ().Length > 0) {
															string msgTo = tivcmsg.To.ToString ();
															msgTo = msgTo.Replace ("<", "");
															msgTo = msgTo.Replace (">", "");
															str += "<b>To : " + msgTo + "</b><br />";
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.036");
													}
													try {
														if (tivcmsg.CC.Count > 0) {
															string msgCC = tivcmsg.CC.ToString ();
															msgCC = msgCC.Replace ("<", "");
															msgCC = msgCC.Replace (">", "");
															str += "<b>Cc : " + msgCC + "</b><br />";
														}
													} catch (Exception e) {

														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.037");


													}



													try {
														if (tivcmsg.Bcc.Count > 0) {
															string msgBCC = tivcmsg.Bcc.ToString ();
															msgBCC = msgBCC.Replace ("<", "");
															msgBCC = msgBCC.Replace (">", "");
															str += "<b>BCc : " + msgBCC + "</b><br />";
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.038");
													}
													try {
														if (tivcmsg.Subject.ToString ().Length > 0) {
															str += "<b>Subject : " + tivcmsg.Subject.ToString () + "</b><br />";
															string str1 = tivcmsg.Subject.ToString ();
															str1.Trim ();
															str1 = str1.Replace (':', '_');
															str1 = str1.Replace ('*', '_');
															str1 = str1.Replace ('?', '_');
															str1 = str1.Replace ('>', '_');
															str1 = str1.Replace ('<', '_');
															str1 = str1.Replace ('|', '_');
															str1 = str1.Replace ('"', '_');
															str1 = str1.Replace ('\\', '_');
															str1 = str1.Replace ('/', '_');
															str1 = str1.Replace ('\t', '_');
															str1 = str1.Replace ('\n', '_');
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.039");
													}
													// The attachment line lists the names gathered
													// above, each followed by a semicolon.
													if (HtmlFilesPath1.Length > 0) {
														str += "<b>Attachment : " + HtmlFilesPath1.ToString () + "</b><br />";
													}

													str += "\r\n";

													// The previously saved HTML is decoded as UTF-8 and
													// placed after the header. The combined text then
													// overwrites the same file.
													str += Encoding.UTF8.GetString (NotamBytes);
													str += "</body></html>";
													try {
														System.IO.File.WriteAllBytes (dFilepath2, System.Text.Encoding.UTF8.GetBytes (str));
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.040");
													}
													try {
														if (folderInfo.ContainerClass == "IPF.Contact") {
															iContactCount++;
															iTotContactConverted++;
															TotContactCountList [fileIndex] = iTotContactConverted;
															Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
														} else if (folderInfo.ContainerClass == "IPF.Appointment") {
															iCalendarCount++;
															iTotCalendarConverted++;
															TotCalendarCountList [fileIndex] = iTotCalendarConverted;
															Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
														} else {
															iMailCount++;
															iTotMailConverted++;
															TotEmailCountList [fileIndex] = iTotMailConverted;
															Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.041");
													}
														iItemCount++;
												}



											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.042");
											}
											}catch(Exception e){
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.042");
												}

										}
										}
										else if (iSavingType == 1) {
											string fileName1 = string.Empty;
											string desFilePath = string.Empty;

											try {
												fileName1 = GetSavingName (msg, tivcmsg, k);
												desFilePath = (folderPath + "/" + fileName1 + ".eml");
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.043");
												continue;
											}
											if (File.Exists (desFilePath)) {
												desFilePath = string.Empty;
												desFilePath = (folderPath + "/" + fileName1 + "_" + k.ToString () + ".eml");
											}
											try {
												int ivmi = 0;
												if (desFilePath.Length > 250) {
													string strName = "";
													strName = desFilePath.Remove (250, desFilePath.Length - 250);
													desFilePath = strName;
													desFilePath += ".eml";
													ivmi = 0;
													while (File.Exists (desFilePath)) {
														desFilePath = strName + "_" + ivmi.ToString () + ".eml";
														ivmi++;
													}
												}
												FileStream fs1 = File.Create (desFilePath);
												fs1.Close ();
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.044");
											}
											// This uses the same check as the MSG branch: a name
											// that could not be created falls back to k.eml.
											if (File.Exists (desFilePath)) {
												File.Delete (desFilePath);
											} else {
												desFilePath = (folderPath + "/" + k.ToString () + ".eml");
											}

											try {
												// EML files hold the message as MailMessage writes
												// it with the default EML options.
												tivcmsg.Save (desFilePath, SaveOptions.DefaultEml);
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.045");
												continue;
											}
											try {
												if (folderInfo.ContainerClass == "IPF.Contact") {
													iContactCount++;
													iTotContactConverted++;
													TotContactCountList [fileIndex] = iTotContactConverted;
													Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
												} else if (folderInfo.ContainerClass == "IPF.Appointment") {
													iCalendarCount++;
													iTotCalendarConverted++;
													TotCalendarCountList [fileIndex] = iTotCalendarConverted;
													Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
												} else {
													iMailCount++;
													iTotMailConverted++;
													TotEmailCountList [fileIndex] = iTotMailConverted;
													Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
												}
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.046");
											}
											iItemCount++;
										}
										else if (iSavingType == 2) {
											string fileName1 = string.Empty;
											string desFilePath = string.Empty;

											try {
												fileName1 = GetSavingName (msg, tivcmsg, k);
												desFilePath = (folderPath + "/" + fileName1 + ".emlx");
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.043");
												continue;
											}
											if (File.Exists (desFilePath)) {
												desFilePath = string.Empty;
												desFilePath = (folderPath + "/" + fileName1 + "_" + k.ToString () + ".emlx");
											}
											try {
												int ivmi = 0;
												if (desFilePath.Length > 250) {
													string strName = "";
													strName = desFilePath.Remove (250, desFilePath.Length - 250);
													desFilePath = strName;
													desFilePath += ".emlx";
													ivmi = 0;
													while (File.Exists (desFilePath)) {
														desFilePath = strName + "_" + ivmi.ToString () + ".emlx";
														ivmi++;
													}
												}
												FileStream fs1 = File.Create (desFilePath);
												fs1.Close ();
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.044");
											}
											if (File.Exists (desFilePath)) {
												File.Delete (desFilePath);
											} else {
												desFilePath = (folderPath + "/" + k.ToString () + ".emlx");
											}

											// EMLX is produced through a temporary 1.msg in the
											// output directory. The message is saved as MSG,
											// reloaded and saved as EMLX, and then the temporary
											// file is removed. Because the name is fixed, every
											// item reuses the same temporary file.
											string tempSaveFile = "";
											try {
												tempSaveFile = folderPath + "/1.msg";
												tivcmsg.Save (tempSaveFile, SaveOptions.DefaultMsg);
												MailMessage mailMsg = MailMessage.Load (tempSaveFile);
												mailMsg.Save (desFilePath, SaveOptions.CreateSaveOptions (MailMessageSaveType.EmlxFormat));
												if (File.Exists (tempSaveFile)) {
													File.Delete (tempSaveFile);
												}
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.045");
												continue;
											}

											try {
												if (folderInfo.ContainerClass == "IPF.Contact") {
													iContactCount++;
													iTotContactConverted++;
													TotContactCountList [fileIndex] = iTotContactConverted;
													Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
												} else if (folderInfo.ContainerClass == "IPF.Appointment") {
													iCalendarCount++;
													iTotCalendarConverted++;
													TotCalendarCountList [fileIndex] = iTotCalendarConverted;
													Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
												} else {
													iMailCount++;
													iTotMailConverted++;
													TotEmailCountList [fileIndex] = iTotMailConverted;
													Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
												}
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.046");
											}
											iItemCount++;
										}




										else if (iSavingType == 4) {
											try {
												// Type 4 writes into the per-folder mbox file opened
												// before the paging loop.
												mboxrdStorageWriterTB.WriteMessage (tivcmsg);
											} catch (Exception e) {
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.047");
												continue;
											}
											try {
												if (folderInfo.ContainerClass == "IPF.Contact") {
													iContactCount++;
													iTotContactConverted++;
													TotContactCountList [fileIndex] = iTotContactConverted;
													Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
												} else if (folderInfo.ContainerClass == "IPF.Appointment") {
													iCalendarCount++;
													iTotCalendarConverted++;
													TotCalendarCountList [fileIndex] = iTotCalendarConverted;
													Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
												} else {
													iMailCount++;
													iTotMailConverted++;
													TotEmailCountList [fileIndex] = iTotMailConverted;
													Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
												}
											}catch(Exception e){
												var message = String.Format ("{0} exception caught", e);
												Log.WriteErrorLog (" " + message + " RFS.048");
											}


											iItemCount++;
										} else {

											if(iSavingType == 13) {

												string fileName1 = string.Empty;
												string desFilePath1 = string.Empty;



												// For PDF, attachments are saved into a scratch
												// directory under the temp path instead of the
												// output folder. That way they can be embedded in
												// the PDF and removed afterwards. The directory is
												// emptied first.
												string strAttachPath=Path.GetTempPath(); 
												try {
													if (strAttachPath.Substring (strAttachPath.Length - 1, 1) != "/") {
														strAttachPath += "/";
													}

													strAttachPath += "TalsaTix/Pdf";
													if (!Directory.Exists (strAttachPath)) {
														Directory.CreateDirectory (strAttachPath);
													}else{
														foreach (var filePath in Directory.EnumerateFiles(strAttachPath, "*.*", SearchOption.TopDirectoryOnly))
														{
															File.Delete(filePath);
														}
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.048-1");

												}
												try {
													fileName1 = GetSavingName (msg, tivcmsg, k);
													desFilePath1 = (folderPath + "/" + fileName1 + ".html");
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.049");
													continue;
												}
												if (File.Exists (desFilePath1)) {
													desFilePath1 = string.Empty;
													desFilePath1 = (folderPath + "/" + fileName1 + "_" + k.ToString () + ".html");
												}
												try {
													int ivmi = 0;
													if (desFilePath1.Length > 250) {
														string strName = "";
														strName = desFilePath1.Remove (250, desFilePath1.Length - 250);
														desFilePath1 = strName;
														desFilePath1 += ".html";
														ivmi = 0;
														while (File.Exists (desFilePath1)) {
															desFilePath1 = strName + "_" + ivmi.ToString () + ".html";
															ivmi++;
														}
													}
													FileStream fs1 = File.Create (desFilePath1);
													fs1.Close ();
												}catch(Exception e){
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.051");
												}
												if (File.Exists (desFilePath1)) {
													File.Delete (desFilePath1);
												} else {
													desFilePath1 = (folderPath + "/" + k.ToString () + ".html");
												}

												{
												// The HTML written here is only an intermediate
												// step; it is deleted once the PDF exists.
												string filePath11 = desFilePath1;

												try {
													tivcmsg.Save (filePath11, SaveOptions.DefaultHtml);
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.052");
													continue;
												}

												{
													byte[] NotamBytes = System.IO.File.ReadAllBytes (filePath11);

													string strMsgDate = string.Empty;
													try {
														strMsgDate = msg.DeliveryTime.ToString ();
													} catch (Exception e) {
														strMsgDate = tivcmsg.Date.ToString ();
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.053");
													}
													string strMsgCC = string.Empty;
													try {
														if (tivcmsg.CC.Count > 0) {
															strMsgCC = tivcmsg.CC.ToString ();
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.054");
													}


													string HtmlFilesPath1 = string.Empty;
													{
													try {
														foreach (MapiAttachment outlookAttachment in MapiMessage.FromMailMessage (tivcmsg, MapiConversionOptions.UnicodeFormat).Attachments) {
															try {
																string strFileName = string.Empty;
																if (outlookAttachment.LongFileName != null) {
																	strFileName = outlookAttachment.LongFileName;
																} else if (outlookAttachment.DisplayName != null) {
																	strFileName = outlookAttachment.DisplayName;
																} else if(outlookAttachment.FileName!=null)
																	{
																	strFileName = outlookAttachment.FileName;
																}

																if (strFileName.Length > 0) {
																	HtmlFilesPath1 += strFileName;
																	HtmlFilesPath1 += ";";
																}
																	strFileName.Trim ();
																	strFileName = strFileName.Replace (':', '_');
																strFileName = strFileName.Replace ('*', '_');
																strFileName = strFileName.Replace ('?', '_');
																strFileName = strFileName.Replace ('>', '_');
																strFileName = strFileName.Replace ('<', '_');
																strFileName = strFileName.Replace ('|', '_');
																strFileName = strFileName.Replace ('"', '_');
																strFileName = strFileName.Replace ('\\', '_');
																strFileName = strFileName.Replace ('/', '_');
																strFileName = strFileName.Replace ('\t', '_');
																strFileName = strFileName.Replace ('\n', '_');
																	// Attachments land in the scratch directory, and
																	// every file found there is embedded later.
																	string HtmlFilesPath = strAttachPath + "/" + strFileName;
																outlookAttachment.Save (HtmlFilesPath);
															} catch (Exception e) {
																var message = String.Format ("{0} exception caught", e);
																Log.WriteErrorLog (" " + message + " RFS.055");
															}
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.056");
													}
													}


													{
														string str = string.Empty;

													string strAttachments=string.Empty;

														string strEncoding = string.Empty;
														try {
															strEncoding = "utf-8";
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.057");
														}
														str = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + strEncoding + "\"></head><body>";

														try {
															if (msg.DeliveryTime.ToString ().Length > 0) {
																str += "<b>Date : " + msg.DeliveryTime.ToString () + "</b><br />";
															} else if (tivcmsg.Date.ToString ().Length > 0) {
																str += "<b>Date : " + tivcmsg.Date.ToString () + "</b><br />";
															}

														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.058");
														}

														try {
															if (tivcmsg.From.ToString ().Length > 0) {
																string msgFrom = tivcmsg.From.ToString ();
																msgFrom = msgFrom.Replace ("<", "");
																msgFrom = msgFrom.Replace (">", "");
																str += "<b>From : " + msgFrom + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.059");
														}
														try {
															if (tivcmsg.To.ToString ().Length > 0) {
																string msgTo = tivcmsg.To.ToString ();
																msgTo = msgTo.Replace ("<", "");
																msgTo = msgTo.Replace (">", "");
																str += "<b>To : " + msgTo + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.060");
														}
														try {
															if (tivcmsg.CC.Count > 0) {
																string msgCC = tivcmsg.CC.ToString ();
																msgCC = msgCC.Replace ("<", "");
																msgCC = msgCC.Replace (">", "");
																str += "<b>Cc : " + msgCC + "</b><br />";
															}
														} catch (Exception e) {

															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.061");


														}



														try {
															if (tivcmsg.Bcc.Count > 0) {
																string msgBCC = tivcmsg.Bcc.ToString ();
																msgBCC = msgBCC.Replace ("<", "");
																msgBCC = msgBCC.Replace (">", "");
																str += "<b>BCc : " + msgBCC + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.062");
														}
														try {
															if (tivcmsg.Subject.ToString ().Length > 0) {
																str += "<b>Subject : " + tivcmsg.Subject.ToString () + "</b><br />";
																string str1 = tivcmsg.Subject.ToString ();
																str1.Trim ();
																str1 = str1.Replace (':', '_');
																str1 = str1.Replace ('*', '_');
																str1 = str1.Replace ('?', '_');
																str1 = str1.Replace ('>', '_');
																str1 = str1.Replace ('<', '_');
																str1 = str1.Replace ('|', '_');
																str1 = str1.Replace ('"', '_');
																str1 = str1.Replace ('\\', '_');
																str1 = str1.Replace ('/', '_');
																str1 = str1.Replace ('\t', '_');
																str1 = str1.Replace ('\n', '_');
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.063");
														}
														if (HtmlFilesPath1.Length > 0) {
															str += "<b>Attachment : " + HtmlFilesPath1.ToString () + "</b><br />";
														}

														str += "\r\n";

														str += Encoding.UTF8.GetString (NotamBytes);
														str += "</body></html>";
														// The combined header and body overwrite the
														// intermediate HTML before the conversion.
														System.IO.File.WriteAllBytes (filePath11, System.Text.Encoding.UTF8.GetBytes (str));

													string strFileNamePdf = "";
													// PDF names follow the same duplicate, length and
													// create-check rules as the other file types.
													strFileNamePdf = (folderPath + "/" + fileName1 + ".pdf");
													if (File.Exists (strFileNamePdf)) {
														strFileNamePdf = string.Empty;
														strFileNamePdf = (folderPath + "/" + fileName1 + "_" + k.ToString () + ".pdf");
													}
													try {
														int ivmi = 0;
														if (strFileNamePdf.Length > 250) {
															string strName = "";
															strName = strFileNamePdf.Remove (250, strFileNamePdf.Length - 250);
															strFileNamePdf = strName;
															strFileNamePdf += ".pdf";
															ivmi = 0;
															while (File.Exists (strFileNamePdf)) {
																strFileNamePdf = strName + "_" + ivmi.ToString () + ".pdf";
																ivmi++;
															}
														}
														FileStream fs1 = File.Create (strFileNamePdf);
														fs1.Close ();
													}catch(Exception e){
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.064");
													}
													if (File.Exists (strFileNamePdf)) {
														File.Delete (strFileNamePdf);
													} else {
														strFileNamePdf = (folderPath + "/" + k.ToString () + ".pdf");
													}

													try {
														MemoryStream msto12 = new MemoryStream (Encoding.UTF8.GetBytes (str));
														StreamWriter sw12 = new StreamWriter (msto12);
														sw12.Write (str);
														sw12.Flush ();
														// Aspose.Words loads the composed HTML from memory
														// with UTF-8 as the load encoding, and saves it as
														// PDF.
														var loadOptions = new Aspose.Words.LoadOptions  { Encoding = Encoding.UTF8 };
														var doc = new Aspose.Words.Document (msto12, loadOptions);
														doc.Save (strFileNamePdf, Aspose.Words.SaveFormat.Pdf);

													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in VC.Thread104");
													}
													string strS = "";
													// The embedding step writes to a sibling file. The
													// last four characters of the PDF path are removed
													// and 1.pdf is appended, so .../Report.pdf gives
													// .../Report1.pdf.
													strS = strFileNamePdf.Remove (strFileNamePdf.Length - 4);
													strS += "1.pdf";

													try {
														// Only when attachment names were listed does iText
														// reopen the PDF and add each file from the scratch
														// directory as an embedded attachment named after
														// it. The new file then replaces the original.
														if (HtmlFilesPath1.Length > 0) {
															
															PdfReader pdfReader = new PdfReader (strFileNamePdf);
															// The rewritten file is written with PDF version
															// 2.0, set through WriterProperties.
															PdfWriter pdfWriter = new PdfWriter (strS, new WriterProperties ().SetPdfVersion (PdfVersion.PDF_2_0));
															PdfDocument doc = new PdfDocument (pdfReader, pdfWriter);
															Document fileAttachmentDoc = new Document (doc);

															foreach (var filePath in Directory.EnumerateFiles(strAttachPath, "*.*", SearchOption.TopDirectoryOnly)) 
															{
																FileInfo fiForAttach = new FileInfo (filePath);
																var bytes = File.ReadAllBytes (filePath);

																PdfFileSpec fs = PdfFileSpec.CreateEmbeddedFileSpec (doc, bytes, (string)null, fiForAttach.Name, null, null, null);
																doc.AddFileAttachment (fiForAttach.Name, fs);
															}

															// Closing the document writes the new file, with its
															// attachments, before it replaces the original.
															doc.Close ();

															File.Delete (strFileNamePdf);
															File.Move (strS, strFileNamePdf);
															File.Delete (strS);
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in VC.TPR79");
													}



													// Product type 1 also watermarks the finished PDF
													// through WaterMarkPdf.
													if (strProductType == "1") {
														try {
															WaterMarkPdf (strFileNamePdf);
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in VC.TPR7901");
														}


													}





													try {
														if (folderInfo.ContainerClass == "IPF.Contact") {
															iContactCount++;
															iTotContactConverted++;
															TotContactCountList [fileIndex] = iTotContactConverted;
															Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
														} else if (folderInfo.ContainerClass == "IPF.Appointment") {
															iCalendarCount++;
															iTotCalendarConverted++;
															TotCalendarCountList [fileIndex] = iTotCalendarConverted;
															Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
														} else {
															iMailCount++;
															iTotMailConverted++;
															TotEmailCountList [fileIndex] = iTotMailConverted;
															Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
														}
													}catch(Exception e){
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.068");
													}
													iItemCount++;
													try {
														// The intermediate HTML and the scratch attachments
														// are removed so the next item starts clean.
														if (File.Exists (filePath11)) {
															File.Delete (filePath11);
														}
														foreach (var filePath in Directory.EnumerateFiles(strAttachPath, "*.*", SearchOption.TopDirectoryOnly))
														{
															File.Delete(filePath);
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.069");
													}
													}
												}
												}
											}



											if (iSavingType == 9) {
												string desFilePath1 = string.Empty;
												if (folderInfo.ContainerClass == "IPF.Appointment") {
													try {
														// Each appointment is saved as a temporary
														// Calendar_k.ics and then merged into
														// AllCalendars.ics in the folder's directory.
														desFilePath1 = folderPath + "/" + "Calendar_" + k.ToString () + ".ics";
														string calendarPath = string.Empty;
														calendarPath = folderPath + "/" + "AllCalendars" + ".ics";
														// strPrevPath is a field that holds the last merged
														// calendar file. When this item targets a different
														// file, END:VCALENDAR is appended to the previous
														// one to close it, because the first item of each
														// file leaves the closing line out.
														if (calendarPath != strPrevPath && strPrevPath.Length > 0) {
															File.AppendAllText (strPrevPath, "END:VCALENDAR");
														}
														// The result of ToMapiMessageItem is cast to
														// MapiCalendar. If the item is another kind, the
														// cast throws and is logged as RFS.071 without
														// counting.
														MapiCalendar cal1 = (MapiCalendar)msg.ToMapiMessageItem ();
														if (cal1 != null) {
															cal1.Save (desFilePath1, AppointmentSaveFormat.Ics);
															try {
																byte[] NotamBytes = System.IO.File.ReadAllBytes (desFilePath1);
																string str = System.Text.Encoding.UTF8.GetString (NotamBytes);
																// After the first item only the event body is
																// wanted. So the calendar header lines, the METHOD
																// line, the PRODID line written by Aspose and the
																// closing line are removed. The first item keeps its
																// header, loses its closing line and gets
																// METHOD:PUBLISH in place of METHOD:REQUEST, so the
																// file holds one calendar wrapper around all events.
																if (File.Exists (calendarPath)) {
																	File.AppendAllText (calendarPath, "\r\n");
																	str = str.Replace ("BEGIN:VCALENDAR", "");
																	str = str.Replace ("VERSION:2.0", "");

																	str = str.Replace ("METHOD:REQUEST", "");
																	str = str.Replace ("PRODID:-//Aspose Ltd//iCalendar Builder (v3.0)//EN", "");
																	str = str.Replace ("END:VCALENDAR", "");

																} else {
																	str = str.Replace ("END:VCALENDAR", "");
																	str = str.Replace ("METHOD:REQUEST", "METHOD:PUBLISH");
																}

																File.AppendAllText (calendarPath, str);
																File.Delete (desFilePath1);
																iCalendarCount++;
																iTotCalendarConverted++;
																TotCalendarCountList [fileIndex] = iTotCalendarConverted;
																iItemCount++;
																Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
																strPrevPath = calendarPath;
															} catch (Exception e) {
																var message = String.Format ("{0} exception caught", e);
																Log.WriteErrorLog (" " + message + " RFS.070");
															}
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.071");
													}
												} else {
													// For type 9, items that are not appointments only
													// update the status text; nothing is written or
													// counted.
													if (folderInfo.ContainerClass == "IPF.Contact") {
														Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
													} else {
														Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
													}
												}
											} else if (iSavingType == 8) {
												string desFilePath1 = string.Empty;
												if (folderInfo.ContainerClass == "IPF.Contact") {
													try {
														string conPath = string.Empty;
														conPath = folderPath + "/" + "AllContacts" + ".vcf";

														// An item that is not a contact makes this cast
														// throw. It is logged as RFS.073 and not counted.
														MapiContact con1 = (MapiContact)msg.ToMapiMessageItem ();
														string strName = "";

														if (con1 != null) {
															// File names come from the contact's display name
															// with slashes replaced, or Contact when that is
															// empty. An existing file adds _1, _2 and so on, so
															// if Ann.vcf is taken the name becomes Ann_1.vcf.
															strName = con1.NameInfo.DisplayName.Replace ('/', '_');
															if (strName.Length <= 0) {
																strName = "Contact";
															}
															desFilePath1 = folderPath + "/" + strName + ".vcf";
															int i11 = 1;
															while (File.Exists (desFilePath1)) {
																desFilePath1 = folderPath + "/" + strName + "_" + i11.ToString () + ".vcf";
																i11++;
															}

															con1.Save (desFilePath1, ContactSaveFormat.VCard);
															try {
																// With singleVCFFlag set, each card is appended to
																// AllContacts.vcf with a line break before it when
																// the file already exists, and the single file is
																// deleted.
																if (singleVCFFlag == true) {
																	byte[] NotamBytes = System.IO.File.ReadAllBytes (desFilePath1);
																	string str = System.Text.Encoding.UTF8.GetString (NotamBytes);
																	if (File.Exists (conPath)) {
																		File.AppendAllText (conPath, "\r\n");
																	}
																	File.AppendAllText (conPath, str);
																	File.Delete (desFilePath1);


																}
																iContactCount++;
																iTotContactConverted++;
																TotContactCountList [fileIndex] = iTotContactConverted;
																iItemCount++;
																Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
															} catch (Exception e) {
																var message = String.Format ("{0} exception caught", e);
																Log.WriteErrorLog (" " + message + " RFS.072");
															}
														}

													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.073");
													}


												} else {

													if (folderInfo.ContainerClass == "IPF.Appointment") {
														Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
													} else {
														Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
													}
												}
											}else if (iSavingType == 7) {
												string paramStatusCheckReturn = string.Empty;

												string strFolderPath = folderPath + "/" + "Attachments";

												// For every item after the first, CreateDirectory
												// returns the existing Attachments directory. Its
												// path is handed to GetCSVStringFromEmail for email
												// rows.
												var directoryInfo = System.IO.Directory.CreateDirectory (strFolderPath);


												if (folderInfo.ContainerClass == "IPF.Contact") {

													try {
														string conPath = string.Empty;
														conPath = folderPath + "/" + "AllContacts" + ".csv";


														// Each folder writes one CSV per category. When the
														// file does not exist yet, this opens an appending
														// UTF-8 writer with a 32500-character buffer, stores
														// it in the shared streamWr and csvWriter fields,
														// and writes the header. Later items reuse those
														// fields, and the writer is closed after the
														// folder's paging loop.
														if (!File.Exists (conPath)) {
															
															System.IO.StreamWriter w = new System.IO.StreamWriter (conPath, true, Encoding.UTF8, 32500);

															CsvWriter csv = new CsvWriter (w, ",");

															streamWr = w;
															csvWriter = csv;
															WriteCSVHeaderCon ();
														}

														MapiContact con1 = (MapiContact)msg.ToMapiMessageItem ();
														// A non-contact item makes the cast throw; it is
														// logged as RFS.074 and not counted.
														if (con1 != null) {
															string str = string.Empty;

															// GetCSVString writes the contact row; it receives
															// the CSV path as well as the contact.
															GetCSVString (con1, conPath);

															iContactCount++;
															iTotContactConverted++;
															TotContactCountList [fileIndex] = iTotContactConverted;
															iItemCount++;

															// code Added To Change Dynamic Lbl
															Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.074");
													}
												} else if (folderInfo.ContainerClass == "IPF.Appointment") {

													try {
														string conPath = string.Empty;
														conPath = folderPath + "/" + "AllCalendars" + ".csv";


														if (!File.Exists (conPath)) {

															System.IO.StreamWriter w = new System.IO.StreamWriter (conPath, true, Encoding.UTF8, 32500);

															CsvWriter csv = new CsvWriter (w, ",");

															streamWr = w;
															csvWriter = csv;
															WriteCSVHeaderCal ();
														}

														// Calendar rows are written by GetCalendarCSVString,
														// and email rows below by GetCSVStringFromEmail,
														// each into the writer set up for its category.
														MapiCalendar calen1 = (MapiCalendar)msg.ToMapiMessageItem ();
														if (calen1 != null) {
															string str = string.Empty;

															GetCalendarCSVString (calen1);

															iCalendarCount++;
															iTotCalendarConverted++;
															TotCalendarCountList [fileIndex] = iTotCalendarConverted;
															iItemCount++;
															Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.075");
													}


												} else {

												try {
													string conPath = string.Empty;
													conPath = folderPath + "/" + "AllItems" + ".csv";


													if (!File.Exists (conPath)) {

														System.IO.StreamWriter w = new System.IO.StreamWriter (conPath, true, Encoding.UTF8, 32500);

														CsvWriter csv = new CsvWriter (w, ",");

														streamWr = w;
														csvWriter = csv;
														WriteCSVHeaderEmail ();
													}

													_ = string.Empty;

													GetCSVStringFromEmail (msg, tivcmsg, strFolderPath);

													iMailCount++;
													iTotMailConverted++;
													TotEmailCountList [fileIndex] = iTotMailConverted;

													// code Added To Change Dynamic Lbl
													Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;

													//Code finish
													iItemCount++;
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.076");
												}
												}
											}
											else if (iSavingType == 16) {
												string paramStatusCheckReturn = string.Empty;

												string outlookFilePath = string.Empty;
												try {
													MemoryStream ms = null;
													bool bLessData = false;

													try {
														ms = new MemoryStream ();
														tivcmsg.Save (ms, SaveOptions.DefaultEml);

														// An upload is tried only when the message, saved as
														// EML, is smaller than 26214400 bytes. A larger
														// message, or one that fails to save, is skipped
														// without counting and without an error.
														if (ms.Length < 26214400) {
															bLessData = true;
														}
															
														
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in RFS.07601");
													}

													// This loop retries the append. On an exception,
													// IMAPAppendAlertReturnFlag is set to 2, an alert is
													// queued on the main thread, and this thread spins
													// until the flag changes. A value of 1 abandons the
													// item, and any other value tries it again.
													while (true) {
														try {

															if (bLessData == true) {



																// Contact and appointment items are not uploaded.
																if (folderInfo.ContainerClass == "IPF.Contact" || folderInfo.ContainerClass == "IPF.Appointment") {
																	break;
																}

																// With a dot delimiter, login type 2 appends to the
																// per-folder MailKit folder. The first message
																// creates strIMAPFolder under the first personal
																// namespace and stores it in folderMK, setting
																// bReadCon.
																if (strDelimeter == ".") {
																	if (iIMAPLoginType == 2) {
																		if (bReadCon == true) {
																			try{
																			var emlMS = new MimeMessage ();
																			// MimeKit needs its own message object, so the item
																			// is saved as EML to emlFilePath and loaded back. It
																			// is then appended with the UserDefined flag and the
																			// message's own date.
																			tivcmsg.Save(emlFilePath, SaveOptions.DefaultEml);
																			var msgForAppend = MimeMessage.Load (emlFilePath);
																			var retpFlags = MessageFlags.UserDefined;
																			var retpDate = msgForAppend.Date;
																			folderMK.Append (msgForAppend, retpFlags, retpDate);
																			}catch(Exception e){
																				var message = String.Format ("{0} exception caught", e);
																				Log.WriteErrorLog (" " + message + " in RFS.0760101");
																			}

																		} else {
																			folderWriteTo = imapClientMK.GetFolder (imapClientMK.PersonalNamespaces [0]).Create (strIMAPFolder, true);
																			folderMK = folderWriteTo;
																			bReadCon = true;
																			var emlMS = new MimeMessage ();
																			tivcmsg.Save(emlFilePath, SaveOptions.DefaultEml);
																			var msgForAppend = MimeMessage.Load (emlFilePath);
																			var retpFlags = MessageFlags.UserDefined;
																			var retpDate = msgForAppend.Date;
																			folderMK.Append (msgForAppend, retpFlags, retpDate);
																		}
																	}
																	
																	if (iIMAPLoginType == 1) {
																		// Login type 1 puts strIMAPFolder under Inbox.,
																		// adding the prefix only once. It creates the folder
																		// if needed and then appends.
																		if (!strIMAPFolder.StartsWith ("Inbox.")) {
																			strIMAPFolder = "Inbox." + strIMAPFolder; // Added to Create Subfolder in Inbox
																		}
																		if (!imapClient.ExistFolder (strIMAPFolder)) {
																			imapClient.CreateFolder (strIMAPFolder);
																		}
																		imapClient.AppendMessages (strIMAPFolder, tivcmsg);
																	}
																} else {


																	// Without a dot delimiter, login type 2 appends to
																	// folderMK, and login type 1 appends to the
																	// folderPath made earlier for this folder.
																	if (iIMAPLoginType == 2) {
																		var emlMS = new MimeMessage ();

																		tivcmsg.Save(emlFilePath, SaveOptions.DefaultEml);
																		var msgForAppend = MimeMessage.Load (emlFilePath);
																		var retpFlags = MessageFlags.UserDefined;
																		var retpDate = msgForAppend.Date;
																		folderMK.Append (msgForAppend, retpFlags, retpDate);
																	}

																	if (iIMAPLoginType == 1) {
																		imapClient.AppendMessages (folderPath, tivcmsg);
																	} 

																}



																try {
																	iMailCount++;
																	iTotMailConverted++;
																	TotEmailCountList [fileIndex] = iTotMailConverted;

																	// code Added To Change Dynamic Lbl
																	Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;

																	//Code finish
																	iItemCount++;
																} catch (Exception e) {
																	var message = String.Format ("{0} exception caught", e);
																	Log.WriteErrorLog (" " + message + " RFS.07602");
																	continue;
																}

																iItemCount++;
															}
															break;
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in RFS.07603");
															IMAPAppendAlertReturnFlag = 2;
															BeginInvokeOnMainThread (() => {
																IMAPAppendAlert();
															});
															while (IMAPAppendAlertReturnFlag == 2) {
															}
															if (IMAPAppendAlertReturnFlag == 1) {
																break;
															}


														}
													}

												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.07604");
													continue;
												}
											}
											 else if (iSavingType == 10) {


												string paramStatusCheckReturn = string.Empty;

												string outlookFilePath = string.Empty;;
												// Types 10, 11, 12 and 15 share one flow: the same
												// size check, contacts and appointments skipped, an
												// append through imapClient to folderPath, and the
												// same alert-driven retry.
												try {
													MemoryStream ms = null;
														bool bLessData = false;
													try {
														ms = new MemoryStream ();
														tivcmsg.Save (ms, SaveOptions.DefaultEml);
														  
														if (ms.Length < 26214400) {
															bLessData = true;
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in RFS.07601");
													}

													while (true) {
														try {
															if (bLessData == true) {
																if (folderInfo.ContainerClass == "IPF.Contact" || folderInfo.ContainerClass == "IPF.Appointment") {
																	break;
																}

																imapClient.AppendMessages (folderPath, tivcmsg);

																try {
																	iMailCount++;
																	iTotMailConverted++;
																	TotEmailCountList [fileIndex] = iTotMailConverted;

																	// code Added To Change Dynamic Lbl
																	Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;

																	//Code finish
																	iItemCount++;
																} catch (Exception e) {
																	var message = String.Format ("{0} exception caught", e);
																	Log.WriteErrorLog (" " + message + " RFS.07602");
																	continue;
																}

																iItemCount++;
															}
															break;
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in RFS.07603");
															IMAPAppendAlertReturnFlag = 2;
															BeginInvokeOnMainThread (() => {
																IMAPAppendAlert();
															});
															while (IMAPAppendAlertReturnFlag == 2) {
															}
															if (IMAPAppendAlertReturnFlag == 1) {
																break;
															}


														}
													}

												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.07604");
													continue;
												}
											
											} else if (iSavingType == 11) {

                                                string paramStatusCheckReturn = string.Empty;
												string outlookFilePath = string.Empty;
												try {
													MemoryStream ms = null;
													bool bLessData = false;
													try {
														ms = new MemoryStream ();
														tivcmsg.Save (ms, SaveOptions.DefaultEml);
														
														if (ms.Length < 26214400) {
															bLessData = true;
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in RFS.07601");
													}

													while (true) {
														try {
															if (bLessData == true) {
																if (folderInfo.ContainerClass == "IPF.Contact" || folderInfo.ContainerClass == "IPF.Appointment") {
																	break;
																}

																imapClient.AppendMessages (folderPath, tivcmsg);


																try {
																	iMailCount++;
																	iTotMailConverted++;
																	TotEmailCountList [fileIndex] = iTotMailConverted;

																	// code Added To Change Dynamic Lbl
																	Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;

																	//Code finish
																	iItemCount++;
																} catch (Exception e) {
																	var message = String.Format ("{0} exception caught", e);
																	Log.WriteErrorLog (" " + message + " RFS.07602");
																	continue;
																}

																iItemCount++;
															}
															break;
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in RFS.07603");
															IMAPAppendAlertReturnFlag = 2;
															BeginInvokeOnMainThread (() => {
																IMAPAppendAlert();
															});
															while (IMAPAppendAlertReturnFlag == 2) {
															}
															if (IMAPAppendAlertReturnFlag == 1) {
																break;
															}


														}
													}

												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.07604");
													continue;
												}



											}else if (iSavingType == 12) {

												string paramStatusCheckReturn = string.Empty;
												string outlookFilePath = string.Empty;
												try {
													MemoryStream ms = null;
														bool bLessData = false;
													try {
														ms = new MemoryStream ();
														tivcmsg.Save (ms, SaveOptions.DefaultEml);
														
														if (ms.Length < 26214400) {
															bLessData = true;
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in RFS.07601");
													}

													while (true) {
														try {
															if (bLessData == true) {
																if (folderInfo.ContainerClass == "IPF.Contact" || folderInfo.ContainerClass == "IPF.Appointment") {
																	break;
																}

																imapClient.AppendMessages (folderPath, tivcmsg);


																try {
																	iMailCount++;
																	iTotMailConverted++;
																	TotEmailCountList [fileIndex] = iTotMailConverted;

																	// code Added To Change Dynamic Lbl
																	Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;

																	//Code finish
																	iItemCount++;
																} catch (Exception e) {
																	var message = String.Format ("{0} exception caught", e);
																	Log.WriteErrorLog (" " + message + " RFS.07602");
																	continue;
																}

																iItemCount++;
															}
															break;
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in RFS.07603");
															IMAPAppendAlertReturnFlag = 2;
															BeginInvokeOnMainThread (() => {
																IMAPAppendAlert();
															});
															while (IMAPAppendAlertReturnFlag == 2) {
															}
															if (IMAPAppendAlertReturnFlag == 1) {
																break;
															}


														}
													}

												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.07604");
													continue;
												}



											}else if (iSavingType == 15) {

												string paramStatusCheckReturn = string.Empty;
												string outlookFilePath = string.Empty;
												try {
													MemoryStream ms = null;
														bool bLessData = false;
													try {
														ms = new MemoryStream ();
														tivcmsg.Save (ms, SaveOptions.DefaultEml);
														
														if (ms.Length < 26214400) {
															bLessData = true;
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in RFS.07601");
													}

													while (true) {
														try {
															if (bLessData == true) {
																if (folderInfo.ContainerClass == "IPF.Contact" || folderInfo.ContainerClass == "IPF.Appointment") {
																	break;
																}

																imapClient.AppendMessages (folderPath, tivcmsg);


																try {
																	iMailCount++;
																	iTotMailConverted++;
																	TotEmailCountList [fileIndex] = iTotMailConverted;

																	// code Added To Change Dynamic Lbl
																	Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;

																	//Code finish
																	iItemCount++;
																} catch (Exception e) {
																	var message = String.Format ("{0} exception caught", e);
																	Log.WriteErrorLog (" " + message + " RFS.07602");
																	continue;
																}

																iItemCount++;
															}
															break;
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in RFS.07603");
															IMAPAppendAlertReturnFlag = 2;
															BeginInvokeOnMainThread (() => {
																IMAPAppendAlert();
															});
															while (IMAPAppendAlertReturnFlag == 2) {
															}
															if (IMAPAppendAlertReturnFlag == 1) {
																break;
															}


														}
													}

												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.07604");
													continue;
												}



											}else if (iSavingType == 14) {
												try {
													try {
														// Type 14 writes only mail items into the mbox file
														// opened during setup. If a write fails, the writer
														// is disposed and the item is not counted.
														if (folderInfo.ContainerClass != "IPF.Contact" && folderInfo.ContainerClass != "IPF.Appointment") {
															mboxrdStorageWriterTB1.WriteMessage (tivcmsg);

															//Code  Added For Count
															iMailCount++;
															iTotMailConverted++;
															TotEmailCountList [fileIndex] = iTotMailConverted;

															// code Added To Change Dynamic Lbl
															Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;

															//Code finish
															iItemCount++;

														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in RFS.07605");
														if(mboxrdStorageWriterTB1!=null){
															mboxrdStorageWriterTB1.Dispose ();
														}
													}

												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " in RFS.07607");
												}



											}else if (iSavingType == 19) {
										

												// With bICSApp set, each appointment goes through a
												// temporary Calendar_k.ics into AllCalendars.ics in
												// the shared calendar directory. Unlike type 9,
												// every item keeps its full calendar wrapper, and
												// items are separated by a line break.
												if (bICSApp == true) {
													string desFilePath1 = string.Empty;
													try {
														desFilePath1 = strCalendarPath + "/" + "Calendar_" + k.ToString () + ".ics";
														string calendarPath = string.Empty;
														calendarPath = strCalendarPath + "/" + "AllCalendars" + ".ics";

														MapiCalendar cal1 = (MapiCalendar)msg.ToMapiMessageItem ();
														if (cal1 != null) {
															cal1.Save (desFilePath1, AppointmentSaveFormat.Ics);
															try {
																byte[] NotamBytes = System.IO.File.ReadAllBytes (desFilePath1);
																string str = System.Text.Encoding.UTF8.GetString (NotamBytes);
																if (File.Exists (calendarPath)) {
																	File.AppendAllText (calendarPath, "\r\n");
																}

																File.AppendAllText (calendarPath, str);
																File.Delete (desFilePath1);
																iCalendarCount++;
																iTotCalendarConverted++;
																TotCalendarCountList [fileIndex] = iTotCalendarConverted;
																Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
															} catch (Exception e) {
																var message = String.Format ("{0} exception caught", e);
																Log.WriteErrorLog (" " + message + " in RFS.07608");
															}
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in RFS.07609");
													}
												} else {
													if (folderInfo.ContainerClass == "IPF.Contact") {
														// Contacts are added to ContactsNew.xml in a fixed
														// Local/Address Book directory under
														// strDestFilePath, through CreateContactsXMLFile.
														string strAccountPathSingle=strDestFilePath + "/Local/Address Book";
														if (!Directory.Exists (strAccountPathSingle)) {
															Directory.CreateDirectory (strAccountPathSingle);
														}

														MapiContact con1 = (MapiContact)msg.ToMapiMessageItem ();
														string conPath = strAccountPathSingle + "/" + "ContactsNew" + ".xml";

														CreateContactsXMLFile (con1, conPath);

														iContactCount++;
														iTotContactConverted++;
														TotContactCountList [fileIndex] = iTotContactConverted;
														Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
													} else {


														string desFilePath1 = string.Empty;
														// Other items each get an XML file named
														// message_0000 followed by k, such as
														// message_000012.xml for k = 12, written by
														// CreateXMLFile.
														desFilePath1 = folderPath + "/" + "message_0000" + k.ToString () + ".xml";
														CreateXMLFile (tivcmsg, msg, desFilePath1, folderPath);

														iMailCount++;
														iTotMailConverted++;
														TotEmailCountList [fileIndex] = iTotMailConverted;
														Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
													}

												}
											} else if (iSavingType == 17) {

												string strFileName1 = string.Empty;
												string strMhtFilePath = string.Empty;

												// Type 17 builds the same header-plus-body HTML as
												// type 5 and converts it to a Word file. Type 18
												// below does the same for plain text.
												string strKSystemWPath = folderPath;

												try {
													strFileName1 = GetSavingName (msg, tivcmsg, k);
													strMhtFilePath = (folderPath + "/" + strFileName1 + ".html");
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.022-0D");
													continue;
												}


												try {
													if (Directory.Exists (strKSystemWPath)) {

														strKSystemWPath += "/Attachments";
														try {
															Directory.CreateDirectory (strKSystemWPath);
														} catch (Exception exc) {
															var message = String.Format ("{0} exception caught", exc);
															Log.WriteErrorLog (" " + message + " RFS.023-0D");
															strKSystemWPath = folderPath;
														}
													} else {
														strKSystemWPath = folderPath;
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.024-0D");
													strKSystemWPath = strDestFilePath;
												}
												try {
													if (File.Exists (strMhtFilePath)) {
														strMhtFilePath = string.Empty;
														strMhtFilePath = (folderPath + "/" + strFileName1 + "_" + k.ToString () + ".html");
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.025-0D");
												}


												try {
													int ivmi = 0;
													if (strMhtFilePath.Length > 250) {
														string strName = "";
														strName = strMhtFilePath.Remove (250, strMhtFilePath.Length - 250);
														strMhtFilePath = strName;
														strMhtFilePath += ".html";
														ivmi = 0;
														while (File.Exists (strMhtFilePath)) {
															strMhtFilePath = strName + "_" + ivmi.ToString () + ".html";
															ivmi++;
														}
													}
													FileStream fs1 = File.Create (strMhtFilePath);
													fs1.Close ();
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.026-0D");
												}
												try {
													if (File.Exists (strMhtFilePath)) {
														File.Delete (strMhtFilePath);
													} else {
														strMhtFilePath = (folderPath + "/" + k.ToString () + ".html");
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.027-0D");
												}
												string filePath11 = strMhtFilePath;


												try {
													try {
														tivcmsg.BodyEncoding = System.Text.Encoding.UTF8;

														tivcmsg.Save (filePath11, SaveOptions.DefaultHtml);
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.028-0D");
														continue;
													}

													int iFileNameIndex = filePath11.Length;

													string destPathWordFile1 = "";
													try {
														// The DOC name comes from the HTML name by dropping
														// its last four characters, which keeps the dot, and
														// adding doc, so .../Report.html becomes
														// .../Report.doc. Over 250 characters, the HTML path
														// is cut to 250 characters instead.
														destPathWordFile1 = filePath11.Substring (0, iFileNameIndex - 4);
														destPathWordFile1 += "doc";
														if (destPathWordFile1.Length > 250) {
															string strName = "";
															strName = filePath11.Remove (250, filePath11.Length - 250);
															destPathWordFile1 = strName;
															destPathWordFile1 += ".doc";
															int ivmi = 0;
															while (File.Exists (destPathWordFile1)) {
																destPathWordFile1 = strName + "_" + ivmi.ToString () + ".doc";
																ivmi++;
															}
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in VC.Thread130-0D");
													}

													byte[] NotamBytes = System.IO.File.ReadAllBytes (filePath11);

													string strMsgDate = string.Empty;
													try {
														strMsgDate = msg.DeliveryTime.ToString ();
													} catch (Exception e) {
														strMsgDate = tivcmsg.Date.ToString ();
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.029-0D");
													}
													string strMsgCC = string.Empty;
													try {
														if (tivcmsg.CC.Count > 0) {
															strMsgCC = tivcmsg.CC.ToString ();
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.030-0D");
													}


													string HtmlFilesPath1 = string.Empty;
													{
														try {
															foreach (MapiAttachment outlookAttachment in MapiMessage.FromMailMessage (tivcmsg, MapiConversionOptions.UnicodeFormat).Attachments) {
																try {
																	string strFileName = string.Empty;
																	if (outlookAttachment.LongFileName != null) {
																		strFileName = outlookAttachment.LongFileName;
																	} else if (outlookAttachment.DisplayName != null) {
																		strFileName = outlookAttachment.DisplayName;
																	} else if(outlookAttachment.FileName!=null)
																	{
																		strFileName = outlookAttachment.FileName;
																	}

																	if (strFileName.Length > 0) {
																		HtmlFilesPath1 += strFileName;
																		HtmlFilesPath1 += ";";
																	}
																	strFileName.Trim ();
																	strFileName = strFileName.Replace (':', '_');
																	strFileName = strFileName.Replace ('*', '_');
																	strFileName = strFileName.Replace ('?', '_');
																	strFileName = strFileName.Replace ('>', '_');
																	strFileName = strFileName.Replace ('<', '_');
																	strFileName = strFileName.Replace ('|', '_');
																	strFileName = strFileName.Replace ('"', '_');
																	strFileName = strFileName.Replace ('\\', '_');
																	strFileName = strFileName.Replace ('/', '_');
																	strFileName = strFileName.Replace ('\t', '_');
																	strFileName = strFileName.Replace ('\n', '_');
																	string HtmlFilesPath = strKSystemWPath + "/" + strFileName;
																	outlookAttachment.Save (HtmlFilesPath);
																} catch (Exception e) {
																	var message = String.Format ("{0} exception caught", e);
																	Log.WriteErrorLog (" " + message + " RFS.031-0D");
																}
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.032-0D");
														}
													}


													{
														string str = string.Empty;

														string strAttachments=string.Empty;

														string strEncoding = string.Empty;
														try {
															strEncoding = "utf-8";
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.033-0D");
														}
														str = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + strEncoding + "\"></head><body>";

														try {
															if (msg.DeliveryTime.ToString ().Length > 0) {
																str += "<b>Date : " + msg.DeliveryTime.ToString () + "</b><br />";
															} else if (tivcmsg.Date.ToString ().Length > 0) {
																str += "<b>Date : " + tivcmsg.Date.ToString () + "</b><br />";
															}

														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.034-0D");
														}

														try {
															if (tivcmsg.From.ToString ().Length > 0) {
																string msgFrom = tivcmsg.From.ToString ();
																msgFrom = msgFrom.Replace ("<", "");
																msgFrom = msgFrom.Replace (">", "");
																str += "<b>From : " + msgFrom + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.035-0D");
														}
														try {
															if (tivcmsg.To.ToString ().Length > 0) {
																string msgTo = tivcmsg.To.ToString ();
																msgTo = msgTo.Replace ("<", "");
																msgTo = msgTo.Replace (">", "");
																str += "<b>To : " + msgTo + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.036-0D");
														}
														try {
															if (tivcmsg.CC.Count > 0) {
																string msgCC = tivcmsg.CC.ToString ();
																msgCC = msgCC.Replace ("<", "");
																msgCC = msgCC.Replace (">", "");
																str += "<b>Cc : " + msgCC + "</b><br />";
															}
														} catch (Exception e) {

															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.037-0D");


														}



														try {
															if (tivcmsg.Bcc.Count > 0) {
																string msgBCC = tivcmsg.Bcc.ToString ();
																msgBCC = msgBCC.Replace ("<", "");
																msgBCC = msgBCC.Replace (">", "");
																str += "<b>BCc : " + msgBCC + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.038-0D");
														}
														try {
															if (tivcmsg.Subject.ToString ().Length > 0) {
																str += "<b>Subject : " + tivcmsg.Subject.ToString () + "</b><br />";
																string str1 = tivcmsg.Subject.ToString ();
																str1.Trim ();
																str1 = str1.Replace (':', '_');
																str1 = str1.Replace ('*', '_');
																str1 = str1.Replace ('?', '_');
																str1 = str1.Replace ('>', '_');
																str1 = str1.Replace ('<', '_');
																str1 = str1.Replace ('|', '_');
																str1 = str1.Replace ('"', '_');
																str1 = str1.Replace ('\\', '_');
																str1 = str1.Replace ('/', '_');
																str1 = str1.Replace ('\t', '_');
																str1 = str1.Replace ('\n', '_');
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.039-0D");
														}
														if (HtmlFilesPath1.Length > 0) {
															str += "<b>Attachment : " + HtmlFilesPath1.ToString () + "</b><br />";
														}

														str += "\r\n";

														str += Encoding.UTF8.GetString (NotamBytes);
														str += "</body></html>";
														try {
															string docNewFile = "";
															docNewFile = destPathWordFile1.Substring(0,destPathWordFile1.Length-4);


															int jIndex = 1;
															// An existing DOC file gets _1, _2 and so on, so if
															// Report.doc is taken the name becomes Report_1.doc.
															while (File.Exists (destPathWordFile1)) {
																destPathWordFile1 = docNewFile + "_" + jIndex.ToString () + ".doc";
																jIndex++;
															}
															MemoryStream msto17 = new MemoryStream (Encoding.UTF8.GetBytes (str));
															StreamWriter sw17 = new StreamWriter (msto17);
															sw17.Write (str);
															sw17.Flush ();
															// Aspose.Words loads the HTML from memory with UTF-8
															// and saves it in Doc format. The item is counted
															// only after this save succeeds.
															var loadOptions = new Aspose.Words.LoadOptions  { Encoding = Encoding.UTF8 };
															var doc = new Aspose.Words.Document (msto17, loadOptions);
															doc.Save (destPathWordFile1, Aspose.Words.SaveFormat.Doc);

															try {
																if (folderInfo.ContainerClass == "IPF.Contact") {
																	iContactCount++;
																	iTotContactConverted++;
																	TotContactCountList [fileIndex] = iTotContactConverted;
																	Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
																} else if (folderInfo.ContainerClass == "IPF.Appointment") {
																	iCalendarCount++;
																	iTotCalendarConverted++;
																	TotCalendarCountList [fileIndex] = iTotCalendarConverted;
																	Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
																} else {
																	iMailCount++;
																	iTotMailConverted++;
																	TotEmailCountList [fileIndex] = iTotMailConverted;
																	Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
																}
															} catch (Exception e) {
																var message = String.Format ("{0} exception caught", e);
																Log.WriteErrorLog (" " + message + " RFS.041-0D");
															}
															iItemCount++;
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in VC.Thread1441-0D");
														}

														// The intermediate HTML is removed whether or not
														// the conversion above succeeded.
														if (File.Exists (filePath11)) {
															File.Delete (filePath11);
														}
													}



												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.042-0D");
												}
											}else if (iSavingType == 18) {

												string strFileName1 = string.Empty;
												string strMhtFilePath = string.Empty;

												string strKSystemWPath = folderPath;

												try {
													strFileName1 = GetSavingName (msg, tivcmsg, k);
													strMhtFilePath = (folderPath + "/" + strFileName1 + ".html");
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.022-0T");
													continue;
												}


												try {
													if (Directory.Exists (strKSystemWPath)) {

														strKSystemWPath += "/Attachments";
														try {
															Directory.CreateDirectory (strKSystemWPath);
														} catch (Exception exc) {
															var message = String.Format ("{0} exception caught", exc);
															Log.WriteErrorLog (" " + message + " RFS.023-0T");
															strKSystemWPath = folderPath;
														}
													} else {
														strKSystemWPath = folderPath;
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.024-0T");
													strKSystemWPath = strDestFilePath;
												}
												try {
													if (File.Exists (strMhtFilePath)) {
														strMhtFilePath = string.Empty;
														strMhtFilePath = (folderPath + "/" + strFileName1 + "_" + k.ToString () + ".html");
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.025-0T");
												}


												try {
													int ivmi = 0;
													if (strMhtFilePath.Length > 250) {
														string strName = "";
														strName = strMhtFilePath.Remove (250, strMhtFilePath.Length - 250);
														strMhtFilePath = strName;
														strMhtFilePath += ".html";
														ivmi = 0;
														while (File.Exists (strMhtFilePath)) {
															strMhtFilePath = strName + "_" + ivmi.ToString () + ".html";
															ivmi++;
														}
													}
													FileStream fs1 = File.Create (strMhtFilePath);
													fs1.Close ();
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.026-0T");
												}
												try {
													if (File.Exists (strMhtFilePath)) {
														File.Delete (strMhtFilePath);
													} else {
														strMhtFilePath = (folderPath + "/" + k.ToString () + ".html");
													}
												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.027-0T");
												}
												string filePath11 = strMhtFilePath;


												try {
													try {
														tivcmsg.BodyEncoding = System.Text.Encoding.UTF8;

														tivcmsg.Save (filePath11, SaveOptions.DefaultHtml);
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.028-0T");
														continue;
													}

													int iFileNameIndex = filePath11.Length;

													string destPathWordFile1 = "";
													try {
														// The TXT name is derived the same way, so
														// .../Report.html becomes .../Report.txt.
														destPathWordFile1 = filePath11.Substring (0, iFileNameIndex - 4);
														destPathWordFile1 += "txt";
														if (destPathWordFile1.Length > 250) {
															string strName = "";
															strName = filePath11.Remove (250, filePath11.Length - 250);
															destPathWordFile1 = strName;
															destPathWordFile1 += ".txt";
															int ivmi = 0;
															while (File.Exists (destPathWordFile1)) {
																destPathWordFile1 = strName + "_" + ivmi.ToString () + ".txt";
																ivmi++;
															}
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " in VC.Thread130-0T");
													}

													byte[] NotamBytes = System.IO.File.ReadAllBytes (filePath11);

													string strMsgDate = string.Empty;
													try {
														strMsgDate = msg.DeliveryTime.ToString ();
													} catch (Exception e) {
														strMsgDate = tivcmsg.Date.ToString ();
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.029-0T");
													}
													string strMsgCC = string.Empty;
													try {
														if (tivcmsg.CC.Count > 0) {
															strMsgCC = tivcmsg.CC.ToString ();
														}
													} catch (Exception e) {
														var message = String.Format ("{0} exception caught", e);
														Log.WriteErrorLog (" " + message + " RFS.030-0T");
													}


													string HtmlFilesPath1 = string.Empty;
													{
														try {
															foreach (MapiAttachment outlookAttachment in MapiMessage.FromMailMessage (tivcmsg, MapiConversionOptions.UnicodeFormat).Attachments) {
																try {
																	string strFileName = string.Empty;
																	if (outlookAttachment.LongFileName != null) {
																		strFileName = outlookAttachment.LongFileName;
																	} else if (outlookAttachment.DisplayName != null) {
																		strFileName = outlookAttachment.DisplayName;
																	} else if(outlookAttachment.FileName!=null)
																	{
																		strFileName = outlookAttachment.FileName;
																	}

																	if (strFileName.Length > 0) {
																		HtmlFilesPath1 += strFileName;
																		HtmlFilesPath1 += ";";
																	}
																	strFileName.Trim ();
																	strFileName = strFileName.Replace (':', '_');
																	strFileName = strFileName.Replace ('*', '_');
																	strFileName = strFileName.Replace ('?', '_');
																	strFileName = strFileName.Replace ('>', '_');
																	strFileName = strFileName.Replace ('<', '_');
																	strFileName = strFileName.Replace ('|', '_');
																	strFileName = strFileName.Replace ('"', '_');
																	strFileName = strFileName.Replace ('\\', '_');
																	strFileName = strFileName.Replace ('/', '_');
																	strFileName = strFileName.Replace ('\t', '_');
																	strFileName = strFileName.Replace ('\n', '_');
																	string HtmlFilesPath = strKSystemWPath + "/" + strFileName;
																	outlookAttachment.Save (HtmlFilesPath);
																} catch (Exception e) {
																	var message = String.Format ("{0} exception caught", e);
																	Log.WriteErrorLog (" " + message + " RFS.031-0T");
																}
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.032-0T");
														}
													}


													{
														string str = string.Empty;

														string strAttachments=string.Empty;

														string strEncoding = string.Empty;
														try {
															strEncoding = "utf-8";
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.033-0T");
														}
														str = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + strEncoding + "\"></head><body>";

														try {
															if (msg.DeliveryTime.ToString ().Length > 0) {
																str += "<b>Date : " + msg.DeliveryTime.ToString () + "</b><br />";
															} else if (tivcmsg.Date.ToString ().Length > 0) {
																str += "<b>Date : " + tivcmsg.Date.ToString () + "</b><br />";
															}

														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.034-0T");
														}

														try {
															if (tivcmsg.From.ToString ().Length > 0) {
																string msgFrom = tivcmsg.From.ToString ();
																msgFrom = msgFrom.Replace ("<", "");
																msgFrom = msgFrom.Replace (">", "");
																str += "<b>From : " + msgFrom + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.035-0T");
														}
														try {
															if (tivcmsg.To.ToString ().Length > 0) {
																string msgTo = tivcmsg.To.ToString ();
																msgTo = msgTo.Replace ("<", "");
																msgTo = msgTo.Replace (">", "");
																str += "<b>To : " + msgTo + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.036-0T");
														}
														try {
															if (tivcmsg.CC.Count > 0) {
																string msgCC = tivcmsg.CC.ToString ();
																msgCC = msgCC.Replace ("<", "");
																msgCC = msgCC.Replace (">", "");
																str += "<b>Cc : " + msgCC + "</b><br />";
															}
														} catch (Exception e) {

															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.037-0T");


														}



														try {
															if (tivcmsg.Bcc.Count > 0) {
																string msgBCC = tivcmsg.Bcc.ToString ();
																msgBCC = msgBCC.Replace ("<", "");
																msgBCC = msgBCC.Replace (">", "");
																str += "<b>BCc : " + msgBCC + "</b><br />";
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.038-0T");
														}
														try {
															if (tivcmsg.Subject.ToString ().Length > 0) {
																str += "<b>Subject : " + tivcmsg.Subject.ToString () + "</b><br />";
																string str1 = tivcmsg.Subject.ToString ();
																str1.Trim ();
																str1 = str1.Replace (':', '_');
																str1 = str1.Replace ('*', '_');
																str1 = str1.Replace ('?', '_');
																str1 = str1.Replace ('>', '_');
																str1 = str1.Replace ('<', '_');
																str1 = str1.Replace ('|', '_');
																str1 = str1.Replace ('"', '_');
																str1 = str1.Replace ('\\', '_');
																str1 = str1.Replace ('/', '_');
																str1 = str1.Replace ('\t', '_');
																str1 = str1.Replace ('\n', '_');
															}
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " RFS.039-0T");
														}
														if (HtmlFilesPath1.Length > 0) {
															str += "<b>Attachment : " + HtmlFilesPath1.ToString () + "</b><br />";
														}

														str += "\r\n";

														str += Encoding.UTF8.GetString (NotamBytes);
														str += "</body></html>";
														try {
															string docNewFile = "";
															docNewFile = destPathWordFile1.Substring(0,destPathWordFile1.Length-4);


															int jIndex = 1;
															while (File.Exists (destPathWordFile1)) {
																destPathWordFile1 = docNewFile + "_" + jIndex.ToString () + ".txt";
																jIndex++;
															}
															MemoryStream msto18 = new MemoryStream (Encoding.UTF8.GetBytes (str));
															StreamWriter sw18 = new StreamWriter (msto18);
															sw18.Write (str);
															sw18.Flush ();
															var loadOptions = new Aspose.Words.LoadOptions  { Encoding = Encoding.UTF8 };
															var doc = new Aspose.Words.Document (msto18, loadOptions);
															// Saved as plain text, so only the text of the
															// header and body remains.
															doc.Save (destPathWordFile1, Aspose.Words.SaveFormat.Text);

															try {
																if (folderInfo.ContainerClass == "IPF.Contact") {
																	iContactCount++;
																	iTotContactConverted++;
																	TotContactCountList [fileIndex] = iTotContactConverted;
																	Tab4ItemStatusUpdateStr = "Contacts-" + tivcmsg.Subject;
																} else if (folderInfo.ContainerClass == "IPF.Appointment") {
																	iCalendarCount++;
																	iTotCalendarConverted++;
																	TotCalendarCountList [fileIndex] = iTotCalendarConverted;
																	Tab4ItemStatusUpdateStr = "Calendar-" + tivcmsg.Subject;
																} else {
																	iMailCount++;
																	iTotMailConverted++;
																	TotEmailCountList [fileIndex] = iTotMailConverted;
																	Tab4ItemStatusUpdateStr = "Email-" + tivcmsg.Subject;
																}
															} catch (Exception e) {
																var message = String.Format ("{0} exception caught", e);
																Log.WriteErrorLog (" " + message + " RFS.041-0T");
															}
															iItemCount++;
														} catch (Exception e) {
															var message = String.Format ("{0} exception caught", e);
															Log.WriteErrorLog (" " + message + " in VC.Thread1441-0T");
														}

														if (File.Exists (filePath11)) {
															File.Delete (filePath11);
														}
													}



												} catch (Exception e) {
													var message = String.Format ("{0} exception caught", e);
													Log.WriteErrorLog (" " + message + " RFS.042-0T");
												}
											}
										}
									}
								
							} catch (Exception e) {
								var message = String.Format ("{0} exception caught", e);
								Log.WriteErrorLog (" " + message +  " RFS.077");
							}
						try {
							// After each item the progress text shows k against the folder's entry
							// count, for example 37/120, and both status views are refreshed.
							Tab4ItemCountStatusUpdateStr=k.ToString () + "/"+ti.ToString ();
								BeginInvokeOnMainThread (() => {
								UpdateExportStatus();
							});
                            
							// Code Added to Display Curr Element Status
							BeginInvokeOnMainThread (() => {
								Tab4ItemStatusUpdate();
							});
							// Code Finish
						} catch (Exception e) {
							var message = String.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + message + " RFS.078");
						}
						}
						} catch (Exception e) {
							// An error outside the per-item handling, such as one while
							// enumerating the page, ends the paging loop for this folder.
							var message = String.Format ("{0} exception caught", e);
						Log.WriteErrorLog (" " + message + " RFS.079");
							break;
						}
					// The offset always moves by 50. With ti = 120 the pages start at 0, 50 and
					// 100, and then tj = 150 ends the loop.
					tj =tj +50;
					BeginInvokeOnMainThread (() => {
							UpdateExportStatus();
						});
					}


						// Disposing the type 4 writer finishes this folder's mbox file.
						if (iSavingType == 4) {
							if(mboxrdStorageWriterTB!=null){
						mboxrdStorageWriterTB.Dispose ();
							}
						}
					// streamWr is a shared field that is closed after each folder whose items were
					// exported, whatever the type. Any exception is ignored, including the one
					// raised when the field is null because no CSV was opened.
					try{
					streamWr.Close ();
					}catch{
					}
						// A stop request returns before the summary and the subfolders.
						if (StopFlag == true) {
						return;
						}
					

				}

				// The summary logs the folder's ContentCount next to the converted count of its
				// category. It runs for every folder that passed the early checks, exported or
				// not, and each such folder also moves the intermediate progress on by a fixed
				// step.
				if(!folderInfo.DisplayName.ToLower().Contains("sync issues"))
				{
					if (folderInfo.ContainerClass == "IPF.Contact") {
						Log.WriteLog ("Total Contacts Count: " + folderInfo.ContentCount.ToString ());
						Log.WriteLog ("Converted Contacts Count: " + iContactCount.ToString ());

					} else if (folderInfo.ContainerClass == "IPF.Appointment") {
						Log.WriteLog ("Total Calendar Count: " + folderInfo.ContentCount.ToString ());
						Log.WriteLog ("Converted Calendar Count: " + iCalendarCount.ToString ());
					} else {
						Log.WriteLog ("Total Messages Count: " + folderInfo.ContentCount.ToString ());
						Log.WriteLog ("Converted Messages Count: " + iMailCount.ToString ());
					}
					Log.WriteLog ("\n");

					IntermediateProgress += IntermediateProgressValue;
					BeginInvokeOnMainThread (() => {
						UpdateIntermediateProgressBar ();
					});
				}



				// Children are processed depth first with the values this call worked out:
				// folderInfo_Write, folderPath (the .sbd directory for type 14) and
				// strCurrentFolder. That is how they end up nested under this folder's
				// destination.
				if (folderInfo.HasSubFolders) {
					foreach (FolderInfo sF in folderInfo.GetSubFolders())
					{
						try{
							if (StopFlag) {
								break;
							}
							// Each child is fetched again by its display name before it is used.
							FolderInfo subFolder = folderInfo.GetSubFolder (sF.DisplayName);
							string strTreePath1= strTreePath + "/" + subFolder.DisplayName;

							// Exception Rule
							if (T31C5 == true) {
								bool bEx = false;
								foreach (string exStr in ExcludeFolderList) {

									if (strTreePath1.IndexOf (exStr) != -1) {
										bEx = true;
										break;
									}
								}
								if (bEx) {
									continue;
								}
							}
							ReadFolderStructure(iSavingType,subFolder,pst,folderInfo_Write,folderPath,strTreePath1,strCurrentFolder,ListSelectedPath,pst,fileIndex,iFileFlag,ref mboxrdStorageWriterTBFile);
						}catch(Exception e){
							var message = String.Format ("{0} exception caught", e);
							Log.WriteErrorLog (" " + message + " RFS.080");
							// If the lookup or the recursion throws, the enumerated sF is
							// processed instead, with the parent's strTreePath rather than the
							// child's.
							ReadFolderStructure(iSavingType,sF,pst,folderInfo_Write,folderPath,strTreePath,strCurrentFolder,ListSelectedPath,pst,fileIndex,iFileFlag,ref mboxrdStorageWriterTBFile);
						}
					}

				}
				try{

				// The type 14 stream and writer stay open while the subfolders are written, and
				// are released only here.
				if (fsA != null) {
					fsA.Close ();
					fsA = null;
				}
				if (mboxrdStorageWriterTB1 != null) {
						mboxrdStorageWriterTB1.Dispose ();
					mboxrdStorageWriterTB1 = null;
				}
				}catch(Exception e){
					var message = String.Format ("{0} exception caught", e);
					Log.WriteErrorLog (" " + message + " in VC.Thread168");
					if(mboxrdStorageWriterTB!=null){
						mboxrdStorageWriterTB.Dispose ();
					}

				}

			} catch(Exception e){
				var message = String.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + message +  " RFS.081");
			}
		}

		/// <summary>
		/// Builds one path segment from a display name. Slash, backslash and NUL become
		/// underscores, so a name cannot add directory levels. A name that is exactly . or ..
		/// becomes _ or __, so it cannot point at the current or parent directory. Other names,
		/// including an empty one, change only by those replacements.
		/// </summary>
		private static string GetPathSegmentName (string name)
		{
			string segment = name.Replace ('/', '_').Replace ('\\', '_').Replace ('\0', '_');
			if (segment == "." || segment == "..") {
				segment = segment.Replace ('.', '_');
			}
			return segment;
		}


		}
	}
