#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using SpecialFolder = System.Environment.SpecialFolder;
using Rectangle = CoreGraphics.CGRect;

namespace MacMBoxExport
{    
    public partial class ViewController : NSViewController
    {
        public delegate void RefreshNode();
        public delegate void UpdateTab4Status();
        public delegate void getDir(string dir, ref long Pid, Node nn);

        void ReleaseDesignerOutlets ()
		{
			if (ActLic != null) {
				ActLic.Dispose ();
				ActLic = null;
			}

			if (BackButton != null) {
				BackButton.Dispose ();
				BackButton = null;
			}

			if (CheckPST1 != null) {
				CheckPST1.Dispose ();
				CheckPST1 = null;
			}

			if (CheckPst2 != null) {
				CheckPst2.Dispose ();
				CheckPst2 = null;
			}

			if (CheckPST3 != null) {
				CheckPST3.Dispose ();
				CheckPST3 = null;
			}

			if (ComboExportType != null) {
				ComboExportType.Dispose ();
				ComboExportType = null;
			}

			if (ComboNameCon != null) {
				ComboNameCon.Dispose ();
				ComboNameCon = null;
			}

			if (DestPathField != null) {
				DestPathField.Dispose ();
				DestPathField = null;
			}

			if (EDate != null) {
				EDate.Dispose ();
				EDate = null;
			}

			if (EMonth != null) {
				EMonth.Dispose ();
				EMonth = null;
			}

			if (EYear != null) {
				EYear.Dispose ();
				EYear = null;
			}

			if (FirstProgressBar != null) {
				FirstProgressBar.Dispose ();
				FirstProgressBar = null;
			}

			if (NextButton != null) {
				NextButton.Dispose ();
				NextButton = null;
			}

			if (PopupCellExportType != null) {
				PopupCellExportType.Dispose ();
				PopupCellExportType = null;
			}

			if (PopupExportType != null) {
				PopupExportType.Dispose ();
				PopupExportType = null;
			}

			if (PopupNameCon != null) {
				PopupNameCon.Dispose ();
				PopupNameCon = null;
			}

			if (ProdNameLabelText1 != null) {
				ProdNameLabelText1.Dispose ();
				ProdNameLabelText1 = null;
			}

			if (ProdNameLabelText2 != null) {
				ProdNameLabelText2.Dispose ();
				ProdNameLabelText2 = null;
			}

			if (SDate != null) {
				SDate.Dispose ();
				SDate = null;
			}

			if (SMonth != null) {
				SMonth.Dispose ();
				SMonth = null;
			}

			if (StopButton != null) {
				StopButton.Dispose ();
				StopButton = null;
			}

			if (SYear != null) {
				SYear.Dispose ();
				SYear = null;
			}

			if (Tab1 != null) {
				Tab1.Dispose ();
				Tab1 = null;
			}

			if (Tab1AddFiles != null) {
				Tab1AddFiles.Dispose ();
				Tab1AddFiles = null;
			}

			if (Tab1AddFolder != null) {
				Tab1AddFolder.Dispose ();
				Tab1AddFolder = null;
			}

			if (Tab1BusyCursor != null) {
				Tab1BusyCursor.Dispose ();
				Tab1BusyCursor = null;
			}

			if (Tab1Remove != null) {
				Tab1Remove.Dispose ();
				Tab1Remove = null;
			}

			if (Tab1RemoveAll != null) {
				Tab1RemoveAll.Dispose ();
				Tab1RemoveAll = null;
			}

			if (Tab1Table != null) {
				Tab1Table.Dispose ();
				Tab1Table = null;
			}

			if (Tab1TableColumn1 != null) {
				Tab1TableColumn1.Dispose ();
				Tab1TableColumn1 = null;
			}

			if (Tab2 != null) {
				Tab2.Dispose ();
				Tab2 = null;
			}

			if (Tab2OutlineView != null) {
				Tab2OutlineView.Dispose ();
				Tab2OutlineView = null;
			}

			if (Tab2StopButton != null) {
				Tab2StopButton.Dispose ();
				Tab2StopButton = null;
			}

			if (Tab2Table != null) {
				Tab2Table.Dispose ();
				Tab2Table = null;
			}

			if (Tab2TableColumn1 != null) {
				Tab2TableColumn1.Dispose ();
				Tab2TableColumn1 = null;
			}

			if (Tab2WaitCursor != null) {
				Tab2WaitCursor.Dispose ();
				Tab2WaitCursor = null;
			}

			if (Tab2WaitMessage != null) {
				Tab2WaitMessage.Dispose ();
				Tab2WaitMessage = null;
			}

			if (Tab2WaitMessage2 != null) {
				Tab2WaitMessage2.Dispose ();
				Tab2WaitMessage2 = null;
			}

			if (Tab3 != null) {
				Tab3.Dispose ();
				Tab3 = null;
			}

			if (Tab31 != null) {
				Tab31.Dispose ();
				Tab31 = null;
			}

			if (Tab31Check1 != null) {
				Tab31Check1.Dispose ();
				Tab31Check1 = null;
			}

			if (Tab31Check1DateRangeCheck != null) {
				Tab31Check1DateRangeCheck.Dispose ();
				Tab31Check1DateRangeCheck = null;
			}

			if (Tab31Check1ExAttCheck != null) {
				Tab31Check1ExAttCheck.Dispose ();
				Tab31Check1ExAttCheck = null;
			}

			if (Tab31Check1ExEmFolCheck != null) {
				Tab31Check1ExEmFolCheck.Dispose ();
				Tab31Check1ExEmFolCheck = null;
			}

			if (Tab31Check1ExFolCheck != null) {
				Tab31Check1ExFolCheck.Dispose ();
				Tab31Check1ExFolCheck = null;
			}

			if (Tab31Check1ExFolText != null) {
				Tab31Check1ExFolText.Dispose ();
				Tab31Check1ExFolText = null;
			}

			if (Tab31Check1FromCheck != null) {
				Tab31Check1FromCheck.Dispose ();
				Tab31Check1FromCheck = null;
			}

			if (Tab31Check1FromText != null) {
				Tab31Check1FromText.Dispose ();
				Tab31Check1FromText = null;
			}

			if (Tab31Check1InAttCheck != null) {
				Tab31Check1InAttCheck.Dispose ();
				Tab31Check1InAttCheck = null;
			}

			if (Tab31Check1SubCheck != null) {
				Tab31Check1SubCheck.Dispose ();
				Tab31Check1SubCheck = null;
			}

			if (Tab31Check1SubText != null) {
				Tab31Check1SubText.Dispose ();
				Tab31Check1SubText = null;
			}

			if (Tab31Check1ToCheck != null) {
				Tab31Check1ToCheck.Dispose ();
				Tab31Check1ToCheck = null;
			}

			if (Tab31Check1ToText != null) {
				Tab31Check1ToText.Dispose ();
				Tab31Check1ToText = null;
			}

			if (Tab3Box2 != null) {
				Tab3Box2.Dispose ();
				Tab3Box2 = null;
			}

			if (Tab3Box2DestBrowseButton != null) {
				Tab3Box2DestBrowseButton.Dispose ();
				Tab3Box2DestBrowseButton = null;
			}

			if (Tab3Box2DestEdit != null) {
				Tab3Box2DestEdit.Dispose ();
				Tab3Box2DestEdit = null;
			}

			if (Tab3Box2DestText != null) {
				Tab3Box2DestText.Dispose ();
				Tab3Box2DestText = null;
			}

			if (Tab3Box2THelp != null) {
				Tab3Box2THelp.Dispose ();
				Tab3Box2THelp = null;
			}

			if (Tab3Box3 != null) {
				Tab3Box3.Dispose ();
				Tab3Box3 = null;
			}

			if (Tab3Box3C2 != null) {
				Tab3Box3C2.Dispose ();
				Tab3Box3C2 = null;
			}

			if (Tab3Box3Text != null) {
				Tab3Box3Text.Dispose ();
				Tab3Box3Text = null;
			}

			if (Tab3Box4 != null) {
				Tab3Box4.Dispose ();
				Tab3Box4 = null;
			}

			if (Tab3Box4EditEmail != null) {
				Tab3Box4EditEmail.Dispose ();
				Tab3Box4EditEmail = null;
			}

			if (Tab3Box4EditHost != null) {
				Tab3Box4EditHost.Dispose ();
				Tab3Box4EditHost = null;
			}

			if (Tab3Box4EditPassword != null) {
				Tab3Box4EditPassword.Dispose ();
				Tab3Box4EditPassword = null;
			}

			if (Tab3Box4EditPort != null) {
				Tab3Box4EditPort.Dispose ();
				Tab3Box4EditPort = null;
			}

			if (Tab3Box4TeaxPass != null) {
				Tab3Box4TeaxPass.Dispose ();
				Tab3Box4TeaxPass = null;
			}

			if (Tab3Box4Text != null) {
				Tab3Box4Text.Dispose ();
				Tab3Box4Text = null;
			}

			if (Tab3Box4TextEmail != null) {
				Tab3Box4TextEmail.Dispose ();
				Tab3Box4TextEmail = null;
			}

			if (Tab3Box4TextHost != null) {
				Tab3Box4TextHost.Dispose ();
				Tab3Box4TextHost = null;
			}

			if (Tab3Box4TextPort != null) {
				Tab3Box4TextPort.Dispose ();
				Tab3Box4TextPort = null;
			}

			if (Tab3SingleVCF != null) {
				Tab3SingleVCF.Dispose ();
				Tab3SingleVCF = null;
			}

			if (Tab4 != null) {
				Tab4.Dispose ();
				Tab4 = null;
			}

			if (Tab4FileCount != null) {
				Tab4FileCount.Dispose ();
				Tab4FileCount = null;
			}

			if (Tab4FileCountStatusText != null) {
				Tab4FileCountStatusText.Dispose ();
				Tab4FileCountStatusText = null;
			}

			if (Tab4FolderCountStatusText != null) {
				Tab4FolderCountStatusText.Dispose ();
				Tab4FolderCountStatusText = null;
			}

			if (Tab4ItemCountStatusText != null) {
				Tab4ItemCountStatusText.Dispose ();
				Tab4ItemCountStatusText = null;
			}

			if (Tab4ProgressBar != null) {
				Tab4ProgressBar.Dispose ();
				Tab4ProgressBar = null;
			}

			if (Tab4StatusText != null) {
				Tab4StatusText.Dispose ();
				Tab4StatusText = null;
			}

			if (Tab4StatusText2 != null) {
				Tab4StatusText2.Dispose ();
				Tab4StatusText2 = null;
			}

			if (Tab4StatusText3 != null) {
				Tab4StatusText3.Dispose ();
				Tab4StatusText3 = null;
			}

			if (Tab4Table != null) {
				Tab4Table.Dispose ();
				Tab4Table = null;
			}

			if (Tab4TableColumn1 != null) {
				Tab4TableColumn1.Dispose ();
				Tab4TableColumn1 = null;
			}

			if (Tab4TableColumn2 != null) {
				Tab4TableColumn2.Dispose ();
				Tab4TableColumn2 = null;
			}

			if (Tab4TableColumn3 != null) {
				Tab4TableColumn3.Dispose ();
				Tab4TableColumn3 = null;
			}

			if (Tab4TableColumn4 != null) {
				Tab4TableColumn4.Dispose ();
				Tab4TableColumn4 = null;
			}

			if (TabView != null) {
				TabView.Dispose ();
				TabView = null;
			}

			if (Tab3DefaultFolder != null) {
				Tab3DefaultFolder.Dispose ();
				Tab3DefaultFolder = null;
			}
		}
	}

	public class Tab1Table
    {
        public string Title { get; set; } = "";
        public Tab1Table() { }
        public Tab1Table(string title)
        {
            Title = title;
        }
    }

    public class Tab1TableDataSource : NSTableViewDataSource
    {
        public List<Tab1Table> Tab1TableList = new List<Tab1Table>();
        public Tab1TableDataSource() { }
        
        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab1TableList.Count;
        }
    }

    public class Tab1TableDelegate : NSTableViewDelegate
    {
        private const string CellIdentifier = "ProdCell";
        private Tab1TableDataSource DataSource;
        public Tab1TableDelegate() { }
        public Tab1TableDelegate(Tab1TableDataSource datasource)
        {
            this.DataSource = datasource;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var view = (NSTextField)tableView.MakeView(CellIdentifier, this);
            if (view == null)
            {
                view = new NSTextField();
                view.Identifier = CellIdentifier;
                view.BackgroundColor = NSColor.Clear;
                view.Bordered = false;
                view.Selectable = false;
                view.Editable = false;
                view.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            }
            if (tableColumn.Title == "Files/ Folders")
            {
                view.StringValue = this.DataSource.Tab1TableList[(int)row].Title;
                view.ToolTip = this.DataSource.Tab1TableList[(int)row].Title;
            }
            return view;
        }
    }

    public class Tab2TableDataSource : NSOutlineViewDataSource
    {
        protected Node tdsNode;
        public Tab2TableDataSource() { }

        public Tab2TableDataSource(Node tmpNode)
        {
            this.tdsNode = tmpNode;
        }

        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            try
            {
                if (item == null)
                {
                    return 1;
                }
                else
                {
                    Node node = item as Node;
                    if (node != null)
                    {
                        return node.NodeList.Count;
                    }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TDS.GetChildrenCount");
                return 0;
            }
        }

        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            try
            {
                if (item == null)
                {
                    return tdsNode.HasChildren;
                }
                else
                {
                    Node node = item as Node;
                    if (node != null)
                    {
                        return node.HasChildren;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TDS.ItemExpandable");
                return false;
            }

        }

        public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            try
            {
                if (item == null)
                {
                    return (NSString)tdsNode.Name;
                }

                Node node = item as Node;
                if (node != null)
                {
                    return (NSString)node.Name;
                }
                return new NSString();
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TDS.GetObjectValue");
                return (NSString)tdsNode.Name;
            }
        }

        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            try
            {

                if (item == null)
                {
                    return tdsNode;
                }

                return (item as Node).NodeList[(int)childIndex];
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TDS.GetChild");
                return tdsNode;
            }
        }
    }

    public class Tab2TableDelegate : NSOutlineViewDelegate
    {
        public Tab2TableDelegate() { }

        public Tab2TableDelegate(Tab2TableDataSource datasource) { }

        public void ShowAllParent(Node node, int state)
        {
            try
            {
                if (node == null)
                {
                    return;
                }

                if (node != null)
                {
                    if (CheckChildCheckBoxState(node, state) == 0)
                    {
                        node.State = state;
                    }
                    else
                    {
                        node.State = 3;
                    }
                    ShowAllParent(node.Parent, state);
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TD.ShowAllParent");
            }
        }

        public int CheckChildCheckBoxState(Node node, int state)
        {
            try
            {
                int NODESTATE = state;
                int FLAG = 0;

                if (node.HasChildren)
                {
                    foreach (var item in node.leaf)
                    {
                        if (NODESTATE != item.State)
                        {
                            FLAG = 1;
                            break;
                        }
                    }
                }
                return FLAG;
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TD.CheckChildCheckBoxState");
                return 0;
            }
        }

        public void ShowAllNodes(Node node, int state)
        {
            try
            {
                if (node.HasChildren)
                {
                    foreach (var childrenNode in node.leaf)
                    {
                        childrenNode.State = state;
                        ShowAllNodes(childrenNode, state);
                    }
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TD.ShowAllNodes");
            }
        }

        public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            Node NodeObj;
            try
            {
                NodeObj = (Node)item;
                var tableCellView = new NSTableCellView();
                tableCellView.TextField = new NSTextField(new Rectangle(42, 0, 800, 16));
                tableCellView.AddSubview(tableCellView.TextField);

                tableCellView.TextField.BackgroundColor = NSColor.Clear;
                tableCellView.TextField.Bordered = false;
                tableCellView.TextField.Editable = false;
                tableCellView.TextField.Selectable = false;

                tableCellView.TextField.StringValue = NodeObj.Name;
                tableCellView.TextField.ToolTip = NodeObj.Name;
                var myView = new NSButton(new Rectangle(5, 0, 16, 16));
                tableCellView.AddSubview(myView);
                myView.SetButtonType(NSButtonType.Switch);
                myView.AllowsMixedState = true;

                myView.State = GetNodeObjState(NodeObj);

                try
                {
                    myView.Activated += delegate
                    {
                        if (NodeObj.State == 1)
                        {
                            NodeObj.State = 2;
                        }
                        else if (NodeObj.State == 2)
                        {
                            NodeObj.State = 1;
                        }
                        else
                        {
                            NodeObj.State = 1;
                        }
                        this.ShowAllNodes(NodeObj, NodeObj.State);
                        outlineView.ReloadData();
                    };
                }
                catch (Exception ex)
                {
                    string m1 = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + m1 + " in T2TD.GetView1");
                }

                tableCellView.ImageView = new NSImageView(new Rectangle(22, 0, 16, 16));
                tableCellView.AddSubview(tableCellView.ImageView);
                var imageName = "Folder.png";
                if (tableColumn.Title == "Files")
                {
                    if (NodeObj.Name.ToLower().Trim().Contains("address book") || NodeObj.Name.ToLower().Trim().Contains("contacts") ||
                        NodeObj.Name.ToLower().Trim().Contains("blacklist") || NodeObj.Name.ToLower().Trim().Contains("whitelist") ||
                        NodeObj.Name.ToLower().Trim().Contains("kontakte") || NodeObj.Name.ToLower().Trim().Contains("adressbuch"))
                    {
                        imageName = "Contact.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().Contains("calendar") || NodeObj.Name.ToLower().Trim().Contains("kalender"))
                    {
                        imageName = "Calender.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().Contains("deleted items") || NodeObj.Name.ToLower().Trim().Contains("trash"))
                    {
                        imageName = "Deleted.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().Contains("drafts"))
                    {
                        imageName = "Draft.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().Contains("inbox"))
                    {
                        imageName = "Inbox.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().Contains("sent items"))
                    {
                        imageName = "Sent.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().Contains("notes"))
                    {
                        imageName = "Notes.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().Contains("tasks"))
                    {
                        imageName = "Task.png";
                    }
                    else if (NodeObj.Name.ToLower().Trim().EndsWith(".pst", StringComparison.CurrentCulture) || NodeObj.Name.ToLower().Trim().EndsWith(".ost", StringComparison.CurrentCulture))
                    {
                        imageName = "File.png";
                    }
                    else if (NodeObj.Name == "Root")
                    {
                        imageName = "Root.png";
                    }

                    tableCellView.ImageView.Image = NSImage.ImageNamed(imageName);
                    tableCellView.TextField.StringValue = NodeObj.Name;
                }
                return tableCellView;
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TD.GetView2");
                return new NSOutlineView();
            }
        }

        private int GetCheckboxState(NSButton checkbox)
        {
            try
            {
                switch ((long)checkbox.State)
                {
                    case 1:
                        return 2;
                    case 0:
                        return 1;
                    case -1:
                        return 3;
                }
                return 1;
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TD.GetCheckboxState");
                return 1;
            }
        }

        private NSCellStateValue GetNodeObjState(Node NodeObj)
        {
            try
            {
                switch (NodeObj.State)
                {
                    case 2:
                        return NSCellStateValue.On;
                    case 1:
                        return NSCellStateValue.Off;
                    case 3:
                        return NSCellStateValue.Mixed;
                    default:
                        return NSCellStateValue.Off;
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + m + " in T2TD.GetNodeObjState");
                return NSCellStateValue.Off;
            }
        }

        public bool WriteLog(string strMessage)
        {
            try
            {
                FileStream objFilestream = new FileStream(Environment.GetFolderPath(SpecialFolder.Desktop) + @"/DirInfo.txt", FileMode.Append, FileAccess.Write);
                StreamWriter objStreamWriter = new StreamWriter((Stream)objFilestream);
                objStreamWriter.WriteLine(strMessage);
                objStreamWriter.Close();
                objFilestream.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Tab4Table
    {
        public string FirstColumn { get; set; } = "";
        public string SecondColumn { get; set; } = "";
        public string ThirdColumn { get; set; } = "";
        public string ForthColumn { get; set; } = "";
        public string FifthColumn { get; set; } = "";
        public string SixthColumn { get; set; } = "";

        public Tab4Table() { }

        public Tab4Table(string FirstColumn, string SecondColumn, string ThirdColumn, string ForthColumn, string FifthColumn, string SixthColumn)
        {
            this.FirstColumn = FirstColumn;
            this.SecondColumn = SecondColumn;
            this.ThirdColumn = ThirdColumn;
            this.ForthColumn = ForthColumn;
            this.FifthColumn = FifthColumn;
            this.SixthColumn = SixthColumn;
        }
    }

    public class Tab4TableDataSource : NSTableViewDataSource
    {
        public List<Tab4Table> Tab4TableList = new List<Tab4Table>();

        public Tab4TableDataSource() { }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Tab4TableList.Count;
        }
    }

    public class Tab4TableDelegate : NSTableViewDelegate
    {
        private const string CellIdentifier = "ProdCell";
        private Tab4TableDataSource DataSource;
        public Tab4TableDelegate() { }
        public Tab4TableDelegate(Tab4TableDataSource datasource)
        {
            this.DataSource = datasource;
        }

        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return true;
        }
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var view = (NSTextField)tableView.MakeView(CellIdentifier, this);
            if (view == null)
            {
                view = new NSTextField();
                view.Identifier = CellIdentifier;
                view.BackgroundColor = NSColor.Clear;
                view.Bordered = false;
                view.Selectable = false;
                view.Editable = false;
                view.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            }

            view.ToolTip = null;
            switch (tableColumn.Title)
            {
                case "Files":
                    view.StringValue = this.DataSource.Tab4TableList[(int)row].FirstColumn;
                    view.ToolTip = this.DataSource.Tab4TableList[(int)row].FirstColumn;
                    break;

                case "Email Counts":
                    view.StringValue = this.DataSource.Tab4TableList[(int)row].SecondColumn;
                    break;

                case "Contact Counts":
                    view.StringValue = this.DataSource.Tab4TableList[(int)row].ThirdColumn;
                    break;

                case "Calendar Counts":
                    view.StringValue = this.DataSource.Tab4TableList[(int)row].ForthColumn;
                    break;

                case "Other Counts":
                    view.StringValue = this.DataSource.Tab4TableList[(int)row].FifthColumn;
                    break;

                case "Status":
                    view.StringValue = this.DataSource.Tab4TableList[(int)row].SixthColumn;
                    break;
            }
            return view;
        }
    }
    public class Log
    {
        public Log() { }

        public static bool WriteLog(string strMessage)
        {
            try
            {
                FileStream objFilestream = new FileStream(Environment.GetFolderPath(SpecialFolder.Desktop) + @"/TalsaTix/" + Constants.PRODUCTNAMEDIR + "/SavingLog.txt", FileMode.Append, FileAccess.Write);
                StreamWriter objStreamWriter = new StreamWriter((Stream)objFilestream);
                objStreamWriter.WriteLine(strMessage);
                objStreamWriter.Close();
                objFilestream.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool WriteErrorLog(string strMessage)
        {
            try
            {
                string path = Environment.GetFolderPath(SpecialFolder.Desktop);
                path = path + @"/TalsaTix/" + Constants.PRODUCTNAMEDIR + @"/" + Constants.PRODUCTNAMEDIR + "ErrorLog.txt";

                FileStream objFilestream = new FileStream(path, FileMode.Append, FileAccess.Write);
                StreamWriter objStreamWriter = new StreamWriter((Stream)objFilestream);
                objStreamWriter.WriteLine(DateTime.Now.ToString() + " " + strMessage);
                objStreamWriter.Close();
                objFilestream.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
