using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using MailKit;
using MailKit.Security;

namespace MacMBoxExport
{
	// The scan (mbox -> PST in PDS_WizardTemp, the folder tree), the selection, the filters,
	// the IMAP folder helpers and the Thunderbird profile lookup.
	public partial class ViewController
	{
		// The filters that only these methods read: date range, From, To, Subject.
		bool T31C1;
		bool T31C2;
		bool T31C3;
		bool T31C4;
		DateTime filterStartDate;
		DateTime filterEndDate;
		string filterFromText = "";
		string filterToText = "";
		string filterSubjectText = "";
		// Each scanned PST -> the mbox it was built from, so that a PST removed by the end of an
		// export can be built again before the next export.
		Dictionary<string, string> scanPstSources = new Dictionary<string, string>();

		// The scan. Every source mbox becomes a PST under PDS_WizardTemp/<unique>/, laid out as
		// the source is: <unique>/<file name> for an added file (mode 0), <unique>/<path relative
		// to the added folder> for a file found in an added folder (mode 1, whose inputListFinRoot
		// entry is <unique>). The workers then name the output after the original mbox.
		void bkThreadTab1Next_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			Node top = new Node(nodeTree.Name, null);
			bool stopped = false;
			try
			{
				// Tab2StopFlag is reset by Back, not here: a Stop pressed before this thread runs counts.
				foreach (string oldPst in scanPstSources.Keys)
				{
					try
					{
						if (File.Exists(oldPst))
						{
							File.Delete(oldPst);
						}
					}
					catch (Exception ex)
					{
						Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Scan01");
					}
				}
				scanPstSources.Clear();
				inputOSTFilesList.Clear();
				inputListFinRoot.Clear();
				TotFolderCountList.Clear();

				// GetTempPath ends with the separator.
				string tempBase = Path.GetTempPath() + "PDS_WizardTemp/";

				foreach (string entry in inputList.ToList())
				{
					if (Tab2StopFlag == 1)
					{
						stopped = true;
						break;
					}
					string unique = tempBase + Guid.NewGuid().ToString("N").Substring(0, 12);
					// (mbox path, path relative to the added entry)
					List<string[]> sources = new List<string[]>();
					bool isFolder = entry.EndsWith("_D");
					if (isFolder)
					{
						string dir = entry.Substring(0, entry.Length - 2).TrimEnd('/');
						try
						{
							string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
							Array.Sort(files, StringComparer.Ordinal);
							foreach (string f in files)
							{
								try
								{
									new MboxrdStorageReader(f, false).Dispose();
								}
								catch (Exception)
								{
									continue;
								}
								sources.Add(new string[] { f, f.Substring(dir.Length + 1) });
							}
						}
						catch (Exception ex)
						{
							Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Scan02");
							ScanErrorAlert(dir);
						}
					}
					else
					{
						sources.Add(new string[] { entry, Path.GetFileName(entry) });
					}

					foreach (string[] src in sources)
					{
						if (Tab2StopFlag == 1)
						{
							stopped = true;
							break;
						}
						string mboxPath = src[0];
						BeginInvokeOnMainThread(() =>
						{
							Tab2WaitMessage.StringValue = mboxPath;
						});
						string pstPath = unique + "/" + src[1];
						try
						{
							ConvertMboxToPst(mboxPath, pstPath, true);
							if (Tab2StopFlag == 1)
							{
								File.Delete(pstPath);
								stopped = true;
								break;
							}
							int sourceIndex = inputOSTFilesList.Count;
							Node fileNode = new Node(Path.GetFileName(mboxPath), top) { SourceIndex = sourceIndex };
							PersonalStorage pst = PersonalStorage.FromFile(pstPath, false);
							int folderCount;
							try
							{
								FolderInfo root = pst.RootFolder;
								string rootName = root.DisplayName.Length == 0 ? "Root" : root.DisplayName;
								folderCount = AddFolderNodes(root, rootName, rootName, fileNode, sourceIndex);
							}
							finally
							{
								pst.Dispose();
							}
							scanPstSources[pstPath] = mboxPath;
							inputOSTFilesList.Add((isFolder ? "1" : "0") + pstPath);
							inputListFinRoot.Add(isFolder ? unique : "");
							TotFolderCountList.Add(folderCount);
						}
						catch (Exception ex)
						{
							Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Scan03");
							top.NodeList.RemoveAll(n => n.SourceIndex == inputOSTFilesList.Count);
							ScanErrorAlert(mboxPath);
						}
					}
					if (stopped)
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Scan04");
			}

			BeginInvokeOnMainThread(() =>
			{
				try
				{
					nodeTree = top;
					Tab2TableDataSource dataSource = new Tab2TableDataSource(nodeTree);
					Tab2OutlineView.DataSource = dataSource;
					Tab2OutlineView.Delegate = new Tab2TableDelegate(dataSource);
					Tab2OutlineView.ReloadData();
					Tab2StopBusyCursor();
					Tab2WaitMessage.StringValue = " ";
					Tab2WaitMessage2.StringValue = stopped ? "File(s) scanning is stopped" : "File(s) scanning is completed";
					NextButton.Enabled = true;
				}
				catch (Exception ex)
				{
					Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Scan05");
				}
			});
		}

		void ScanErrorAlert(string path)
		{
			BeginInvokeOnMainThread(() => ShowAlert("The file could not be read.", path));
		}

		// Mail goes to a folder named after the mbox file, vCard items to "Contacts" and
		// iCalendar items to "Calendar". Tab2's Stop ends only the scan's conversion (stoppable).
		void ConvertMboxToPst(string mboxPath, string pstPath, bool stoppable)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(pstPath));
			MboxrdStorageReader reader = new MboxrdStorageReader(mboxPath, false);
			PersonalStorage pst = PersonalStorage.Create(pstPath, FileFormatVersion.Unicode);
			try
			{
				FolderInfo mailFolder = pst.RootFolder.AddSubFolder(Path.GetFileName(mboxPath), "IPF.Note");
				List<MapiMessage> contacts = new List<MapiMessage>();
				List<MapiMessage> calendars = new List<MapiMessage>();
				MailMessage msg;
				while ((msg = reader.ReadNextMessage()) != null)
				{
					if (stoppable && Tab2StopFlag == 1)
					{
						break;
					}
					MapiMessage mapi = MapiMessage.FromMailMessage(msg, MapiConversionOptions.UnicodeFormat);
					IMapiMessageItem item = null;
					try
					{
						item = mapi.ToMapiMessageItem();
					}
					catch (Exception ex)
					{
						Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.Scan06");
					}
					if (item is MapiContact)
					{
						contacts.Add(mapi);
					}
					else if (item is MapiCalendar)
					{
						calendars.Add(mapi);
					}
					else
					{
						mailFolder.AddMessage(mapi);
					}
				}
				if (contacts.Count > 0)
				{
					FolderInfo folder = pst.RootFolder.AddSubFolder("Contacts", "IPF.Contact");
					foreach (MapiMessage m in contacts)
					{
						folder.AddMessage(m);
					}
				}
				if (calendars.Count > 0)
				{
					FolderInfo folder = pst.RootFolder.AddSubFolder("Calendar", "IPF.Appointment");
					foreach (MapiMessage m in calendars)
					{
						folder.AddMessage(m);
					}
				}
			}
			finally
			{
				pst.Dispose();
				reader.Dispose();
			}
		}

		// One node per PST folder with the tree path ReadFolderStructure builds; returns the
		// number of folders (as ReadFolderStructure counts them).
		int AddFolderNodes(FolderInfo folder, string name, string treePath, Node parent, int sourceIndex)
		{
			Node node = new Node(name, parent) { SourceIndex = sourceIndex, TreePath = treePath, Empty = folder.ContentCount == 0 };
			int count = 1;
			if (folder.HasSubFolders)
			{
				foreach (FolderInfo sub in folder.GetSubFolders())
				{
					count += AddFolderNodes(sub, sub.DisplayName, treePath + "/" + sub.DisplayName, node, sourceIndex);
				}
			}
			return count;
		}

		// The ticked folders as "index:tree path"; with skipEmpty, not those that hold no item.
		void GetSelectedItems(Node node, bool skipEmpty = false)
		{
			try
			{
				if (node == null)
				{
					return;
				}
				if (node.TreePath.Length > 0 && node.State == 2 && !(skipEmpty && node.Empty))
				{
					inputListFin.Add(node.SourceIndex + ":" + node.TreePath);
				}
				foreach (Node child in node.NodeList)
				{
					GetSelectedItems(child, skipEmpty);
				}
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.GetSelectedItems");
			}
		}

		bool FilterAlert(string text)
		{
			ShowAlert("Details Missing", text);
			return false;
		}

		bool GetTab3Filters()
		{
			T31C = T31C1 = T31C2 = T31C3 = T31C4 = T31C5 = T31C7 = T31C8 = false;
			ExcludeFolderList.Clear();
			RebuildScanPsts();
			// The selection again from the tree, as an earlier export with "Exclude empty
			// folders" may have left it without them.
			bool filters = Tab31Check1.State == NSCellStateValue.On;
			inputListFin.Clear();
			GetSelectedItems(nodeTree, filters && Tab31Check1ExEmFolCheck.State == NSCellStateValue.On);
			if (!filters)
			{
				return true;
			}
			bool c1 = Tab31Check1DateRangeCheck.State == NSCellStateValue.On;
			bool c2 = Tab31Check1FromCheck.State == NSCellStateValue.On;
			bool c3 = Tab31Check1ToCheck.State == NSCellStateValue.On;
			bool c4 = Tab31Check1SubCheck.State == NSCellStateValue.On;
			bool c5 = Tab31Check1ExFolCheck.State == NSCellStateValue.On;
			filterFromText = Tab31Check1FromText.StringValue.Trim();
			filterToText = Tab31Check1ToText.StringValue.Trim();
			filterSubjectText = Tab31Check1SubText.StringValue.Trim();
			List<string> exFolders = Tab31Check1ExFolText.StringValue.Split(new char[] { ',', ';' }).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
			if (c2 && filterFromText.Length == 0)
			{
				return FilterAlert("Please enter the text for the From filter.");
			}
			if (c3 && filterToText.Length == 0)
			{
				return FilterAlert("Please enter the text for the To filter.");
			}
			if (c4 && filterSubjectText.Length == 0)
			{
				return FilterAlert("Please enter the text for the Subject filter.");
			}
			if (c5 && exFolders.Count == 0)
			{
				return FilterAlert("Please enter the folder names to exclude.");
			}
			if (c1)
			{
				filterStartDate = PopupDate(SDate, SMonth, SYear);
				filterEndDate = PopupDate(EDate, EMonth, EYear).AddDays(1).AddSeconds(-1);
				if (filterStartDate > filterEndDate)
				{
					return FilterAlert("The start date is later than the end date.");
				}
			}
			T31C1 = c1;
			T31C2 = c2;
			T31C3 = c3;
			T31C4 = c4;
			T31C5 = c5;
			ExcludeFolderList.AddRange(exFolders);
			T31C7 = Tab31Check1ExAttCheck.State == NSCellStateValue.On;
			T31C8 = Tab31Check1InAttCheck.State == NSCellStateValue.On;
			T31C = c1 || c2 || c3 || c4;
			return true;
		}

		static DateTime PopupDate(NSPopUpButton day, NSPopUpButton month, NSPopUpButton year)
		{
			int y = int.Parse(year.SelectedItem.Title);
			int m = (int)month.IndexOfSelectedItem + 1;
			int d = Math.Min(int.Parse(day.SelectedItem.Title), DateTime.DaysInMonth(y, m));
			return new DateTime(y, m, d, 0, 0, 0);
		}

		// An export deletes the files of PDS_WizardTemp when it ends; build them again for the
		// next one.
		void RebuildScanPsts()
		{
			foreach (KeyValuePair<string, string> kv in scanPstSources)
			{
				try
				{
					if (!File.Exists(kv.Key))
					{
						ConvertMboxToPst(kv.Value, kv.Key, false);
					}
				}
				catch (Exception ex)
				{
					Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.RebuildScanPsts");
				}
			}
		}

		static bool FilterContains(string field, string text)
		{
			return field != null && field.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1;
		}

		bool CheckMessageSave(string from, string to, string subject, DateTime date)
		{
			try
			{
				if (T31C1 && (date < filterStartDate || date > filterEndDate))
				{
					return false;
				}
				if (T31C2 && !FilterContains(from, filterFromText))
				{
					return false;
				}
				if (T31C3 && !FilterContains(to, filterToText))
				{
					return false;
				}
				if (T31C4 && !FilterContains(subject, filterSubjectText))
				{
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.CheckMessageSave");
				return true;
			}
		}

		int MailKitLogin()
		{
			try
			{
				imapClientMK = new MailKit.Net.Imap.ImapClient();
				imapClientMK.Connect(IMAPHost, int.Parse(IMAPPort), SecureSocketOptions.Auto);
				imapClientMK.Authenticate(IMAPEmail, IMAPPass);
				return 0;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.MailKitLogin");
				return 1;
			}
		}

		// Creates every missing level of path (levels split on the server's delimiter, spaces made
		// "_" as ReadFolderStructure makes them) and hands back the name created.
		int CreateIMAPFolder(ref string path, Aspose.Email.Clients.Imap.ImapClient client)
		{
			try
			{
				string delim = client.Delimiter;
				if (string.IsNullOrEmpty(delim))
				{
					delim = "/";
				}
				string current = "";
				foreach (string level in path.Split(new string[] { delim }, StringSplitOptions.RemoveEmptyEntries))
				{
					current = current.Length == 0 ? level.Replace(" ", "_") : current + delim + level.Replace(" ", "_");
					if (!client.ExistFolder(current))
					{
						client.CreateFolder(current);
					}
				}
				if (current.Length == 0)
				{
					return 1;
				}
				path = current;
				return 0;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.CreateIMAPFolder");
				return 1;
			}
		}

		// The same with MailKit, under the first personal namespace; folderMK becomes the last
		// level (appends go there) and path its full name.
		int CreateMKIMAPFolder(ref string path, MailKit.Net.Imap.ImapClient client)
		{
			try
			{
				IMailFolder folder = client.GetFolder(client.PersonalNamespaces[0]);
				string delim = folder.DirectorySeparator.ToString();
				string rel = path;
				if (folder.FullName.Length > 0 && rel.StartsWith(folder.FullName + delim))
				{
					rel = rel.Substring(folder.FullName.Length + 1);
				}
				string[] levels = rel.Split(new string[] { delim }, StringSplitOptions.RemoveEmptyEntries);
				if (levels.Length == 0)
				{
					return 1;
				}
				foreach (string raw in levels)
				{
					string level = raw.Replace(" ", "_");
					IMailFolder sub = folder.GetSubfolders(false).FirstOrDefault(f => f.Name == level || (f.Name.ToUpperInvariant() == "INBOX" && level.ToUpperInvariant() == "INBOX"));
					if (sub == null)
					{
						sub = folder.Create(level, true);
					}
					folder = sub;
				}
				folderMK = folder;
				path = folder.FullName;
				return 0;
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.CreateMKIMAPFolder");
				return 1;
			}
		}

		// <default profile>/Mail/Local Folders of the user's Thunderbird, or "Not Found".
		string FindThunderbirdPath()
		{
			try
			{
				string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				foreach (string tbDir in new string[] { home + "/.thunderbird", home + "/Library/Thunderbird" })
				{
					string ini = tbDir + "/profiles.ini";
					if (!File.Exists(ini))
					{
						continue;
					}
					// section -> key -> value
					List<Dictionary<string, string>> sections = new List<Dictionary<string, string>>();
					Dictionary<string, string> cur = null;
					foreach (string raw in File.ReadAllLines(ini))
					{
						string line = raw.Trim();
						if (line.StartsWith("["))
						{
							cur = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["[section]"] = line.Trim('[', ']') };
							sections.Add(cur);
						}
						else if (cur != null && line.Contains("="))
						{
							int eq = line.IndexOf('=');
							cur[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
						}
					}
					List<string> candidates = new List<string>();
					foreach (Dictionary<string, string> s in sections.Where(x => x["[section]"].StartsWith("Install") && x.ContainsKey("Default")))
					{
						candidates.Add(tbDir + "/" + s["Default"]);
					}
					IEnumerable<Dictionary<string, string>> profiles = sections.Where(x => x["[section]"].StartsWith("Profile") && x.ContainsKey("Path"));
					foreach (Dictionary<string, string> s in profiles.Where(x => x.ContainsKey("Default") && x["Default"] == "1").Concat(profiles))
					{
						bool relative = !s.ContainsKey("IsRelative") || s["IsRelative"] == "1";
						candidates.Add(relative ? tbDir + "/" + s["Path"] : s["Path"]);
					}
					// the Install section's default, else the profile marked Default=1, else the first one
					if (candidates.Count > 0)
					{
						string local = candidates[0].TrimEnd('/') + "/Mail/Local Folders";
						return Directory.Exists(local) ? local : "Not Found";
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteErrorLog(" " + string.Format("{0} exception caught", ex) + " in VC.FindThunderbirdPath");
			}
			return "Not Found";
		}

		// "Work/x.mbox" -> { "Work", "x.mbox" }: each level gets a ".sbd" folder, the last one
		// the mbox file beside it (2.cs:799-880).
		string[] getSubDirInfo(string relPath)
		{
			return relPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
