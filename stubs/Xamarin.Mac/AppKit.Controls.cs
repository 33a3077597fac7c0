// Stand-in for Xamarin.Mac's AppKit controls: plain objects that hold their state (text, title,
// state, enabled, hidden, items, selection, value). Nothing is drawn; the typed commands of the
// stand-in's main loop (MainLoop.cs) read and press them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSCellStateValue : long
	{
		Mixed = -1,
		Off = 0,
		On = 1
	}

	public enum NSButtonType : ulong
	{
		Switch = 3
	}

	public enum NSLineBreakMode : ulong
	{
		TruncatingTail = 4
	}

	public enum NSImageName
	{
		Caution,
		Computer,
		Info
	}

	public class NSView : NSObject
	{
		internal readonly List<NSView> Subviews = new List<NSView>();

		public bool Hidden { get; set; }
		public string Identifier { get; set; }
		public string ToolTip { get; set; }
		// Set on a view controller's view only.
		public NSWindow Window { get; internal set; }
		internal NSView Superview { get; private set; }
		// Set on the page view of a tab view item: the page shows only while its item is selected.
		internal NSTabViewItem TabItem { get; set; }

		public void AddSubview(NSView view)
		{
			Subviews.Add(view);
			view.Superview = this;
		}
	}

	public class NSCell : NSObject
	{
		public NSLineBreakMode LineBreakMode { get; set; }
	}

	public class NSPopUpButtonCell : NSCell
	{
	}

	public class NSControl : NSView
	{
		public bool Enabled { get; set; } = true;
		public string StringValue { get; set; } = "";
		public NSCell Cell { get; } = new NSCell();

		public double DoubleValue
		{
			set { StringValue = value.ToString(CultureInfo.InvariantCulture); }
		}

		public event EventHandler Activated;

		// The control's action: what a click (or a pick) of the user sets off.
		internal void Activate()
		{
			Activated?.Invoke(this, EventArgs.Empty);
		}
	}

	public class NSTextField : NSControl
	{
		public NSTextField()
		{
		}

		public NSTextField(CGRect frame)
		{
		}

		public NSColor BackgroundColor { get; set; }
		public bool Bordered { get; set; }
		public bool Editable { get; set; } = true;
		public bool Selectable { get; set; }
	}

	public class NSSecureTextField : NSTextField
	{
	}

	public class NSComboBox : NSTextField
	{
	}

	public class NSButton : NSControl
	{
		public NSButton()
		{
		}

		public NSButton(CGRect frame)
		{
		}

		public string Title { get; set; } = "";
		public NSCellStateValue State { get; set; }
		public bool AllowsMixedState { get; set; }
		// A checkbox changes its state when clicked.
		internal bool IsSwitch { get; set; }

		public void SetButtonType(NSButtonType type)
		{
			IsSwitch = type == NSButtonType.Switch;
		}
	}

	public class NSMenuItem : NSObject
	{
		internal NSMenuItem(string title)
		{
			Title = title;
		}

		public string Title { get; }
	}

	public class NSPopUpButton : NSButton
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem>();
		NSMenuItem selected;

		public NSMenuItem SelectedItem
		{
			get { return selected; }
		}

		public nint IndexOfSelectedItem
		{
			get { return selected == null ? -1 : items.IndexOf(selected); }
		}

		internal string[] ItemTitles()
		{
			return items.Select(i => i.Title).ToArray();
		}

		// As in AppKit, an item of the same title is removed first and the new one goes last; the
		// first item added to an empty popup becomes the selected one.
		public void AddItem(string title)
		{
			int i = items.FindIndex(m => m.Title == title);
			if (i >= 0)
			{
				RemoveAt(i);
			}
			items.Add(new NSMenuItem(title));
			if (selected == null)
			{
				selected = items[0];
			}
		}

		// An absent title throws, as AppKit's range exception does.
		public void RemoveItem(string title)
		{
			int i = items.FindIndex(m => m.Title == title);
			if (i < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(title), "No item titled " + title);
			}
			RemoveAt(i);
		}

		void RemoveAt(int index)
		{
			NSMenuItem item = items[index];
			items.RemoveAt(index);
			if (item == selected)
			{
				selected = items.Count > 0 ? items[0] : null;
			}
		}

		public void SelectItem(nint index)
		{
			selected = index >= 0 && index < items.Count ? items[(int)index] : null;
		}

		public void SelectItem(string title)
		{
			selected = items.FirstOrDefault(m => m.Title == title);
		}
	}

	public class NSBox : NSView
	{
		public string Title { get; set; } = "";
	}

	public class NSProgressIndicator : NSView
	{
		public double DoubleValue { get; set; }
		internal bool Animating { get; private set; }

		public void StartAnimation(NSObject sender)
		{
			Animating = true;
		}

		public void StopAnimation(NSObject sender)
		{
			Animating = false;
		}
	}

	// Nothing is drawn, so an image keeps nothing of its name.
	public class NSImage : NSObject
	{
		public static NSImage ImageNamed(string name)
		{
			return new NSImage();
		}

		public static NSImage ImageNamed(NSImageName name)
		{
			return new NSImage();
		}
	}

	public class NSImageView : NSControl
	{
		public NSImageView(CGRect frame)
		{
		}

		public NSImage Image { get; set; }
	}

	public class NSColor : NSObject
	{
		public static NSColor Clear { get; } = new NSColor();
	}

	public class NSTabViewItem : NSObject
	{
		internal string Identifier { get; set; }
		internal NSTabView TabView { get; set; }
	}

	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem>();

		public NSTabViewItem Selected { get; private set; }

		internal void Add(NSTabViewItem item)
		{
			items.Add(item);
			item.TabView = this;
			if (Selected == null)
			{
				Selected = item;
			}
		}

		public NSTabViewItem Item(nint index)
		{
			return items[(int)index];
		}

		public void Select(NSTabViewItem item)
		{
			Selected = item;
		}
	}

	public class NSTableColumn : NSObject
	{
		public string Title { get; internal set; }
	}

	public class NSTableCellView : NSView
	{
		public NSTextField TextField { get; set; }
		public NSImageView ImageView { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount(NSTableView tableView)
		{
			return 0;
		}
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			return true;
		}

		public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return null;
		}
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			return 0;
		}

		public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			return false;
		}

		public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			return null;
		}

		public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			return null;
		}
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			return null;
		}
	}

	public class NSTableView : NSControl
	{
		internal readonly List<NSTableColumn> Columns = new List<NSTableColumn>();

		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public NSIndexSet SelectedRows { get; internal set; } = new NSIndexSet(new nuint[0]);

		// No views are kept for reuse: the delegate makes a new one each time.
		public NSView MakeView(string identifier, NSObject owner)
		{
			return null;
		}

		// Rows past the end are dropped from the selection, as AppKit does on reload.
		public void ReloadData()
		{
			nint n = RowCount;
			SelectedRows = new NSIndexSet(SelectedRows.Where(r => (nint)r < n));
		}

		internal virtual nint RowCount
		{
			get { return DataSource == null ? 0 : DataSource.GetRowCount(this); }
		}
	}

	public class NSOutlineView : NSTableView
	{
		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }

		internal override nint RowCount
		{
			get { return Rows().Count; }
		}

		// Every row of the tree, all items expanded, with its depth.
		internal List<(NSObject Item, int Depth)> Rows()
		{
			var rows = new List<(NSObject, int)>();
			if (DataSource != null)
			{
				Walk(null, 0, rows);
			}
			return rows;
		}

		void Walk(NSObject parent, int depth, List<(NSObject, int)> rows)
		{
			nint n = DataSource.GetChildrenCount(this, parent);
			for (nint i = 0; i < n; i++)
			{
				NSObject child = DataSource.GetChild(this, i, parent);
				rows.Add((child, depth));
				if (child != null && DataSource.ItemExpandable(this, child))
				{
					Walk(child, depth + 1, rows);
				}
			}
		}
	}
}
