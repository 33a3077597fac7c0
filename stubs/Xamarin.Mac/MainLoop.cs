// Stand-in for the AppKit run loop: one main thread runs, in order, the typed commands read from
// standard input (the stand-in's mouse and keyboard) and the work that other threads post to it.
// Commands: show | click NAME | click NAME ROW | type NAME TEXT | pick NAME TITLE | rows NAME ROW... |
// wait NAME TEXT | quit. Controls are named by their outlet names (else their storyboard identifier);
// the main window's close button is CloseButton.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Foundation;

namespace AppKit
{
	internal static class MainLoop
	{
		static readonly object gate = new object();
		static readonly Queue<Action> posted = new Queue<Action>();
		static readonly Queue<string> lines = new Queue<string>();
		static bool ended;
		static Thread mainThread;
		// The main window's scene first, then the sheets shown over it.
		internal static readonly List<Scene> Windows = new List<Scene>();

		internal static void Start()
		{
			mainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainContext());
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
				{
					lock (gate)
					{
						lines.Enqueue(line);
						Monitor.PulseAll(gate);
					}
				}
				lock (gate)
				{
					ended = true;
					Monitor.PulseAll(gate);
				}
			}) { IsBackground = true };
			reader.Start();
		}

		internal static void Post(Action action)
		{
			lock (gate)
			{
				posted.Enqueue(action);
				Monitor.PulseAll(gate);
			}
		}

		internal static void Invoke(Action action)
		{
			if (Thread.CurrentThread == mainThread)
			{
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						error = e;
					}
					done.Set();
				});
				done.Wait();
			}
			if (error != null)
			{
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		internal static T Invoke<T>(Func<T> func)
		{
			T result = default;
			Invoke(() => { result = func(); });
			return result;
		}

		// The next input line, for modal UI on the main thread; null once the input has ended.
		internal static string ReadLine()
		{
			lock (gate)
			{
				while (lines.Count == 0 && !ended)
				{
					Monitor.Wait(gate);
				}
				return lines.Count > 0 ? lines.Dequeue() : null;
			}
		}

		internal static void Print(string line)
		{
			Console.Out.WriteLine(line);
			Console.Out.Flush();
		}

		internal static string OneLine(string s)
		{
			return (s ?? "").Replace("\r", "").Replace("\n", "\\n");
		}

		// Runs work of the program; what it throws is printed as one line.
		internal static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null)
				{
					e = e.InnerException;
				}
				Print("EXCEPTION: " + e.GetType().FullName + ": " + OneLine(e.Message) + " " + OneLine(e.StackTrace?.Split('\n').FirstOrDefault()?.Trim()));
			}
		}

		internal static void Run()
		{
			while (true)
			{
				Action work = null;
				string line = null;
				lock (gate)
				{
					while (posted.Count == 0 && lines.Count == 0 && !ended)
					{
						Monitor.Wait(gate);
					}
					if (posted.Count > 0)
					{
						work = posted.Dequeue();
					}
					else if (lines.Count > 0)
					{
						line = lines.Dequeue();
					}
					else
					{
						break;
					}
				}
				if (work != null)
				{
					Guard(work);
				}
				else
				{
					Command(line);
				}
			}
			Quit();
		}

		static void Quit()
		{
			Console.Out.Flush();
			Environment.Exit(0);
		}

		static void Command(string line)
		{
			string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0)
			{
				return;
			}
			Print("> " + line.Trim());
			string verb = w[0];
			if (verb == "quit")
			{
				Quit();
			}
			if (verb == "show")
			{
				Guard(Show);
				return;
			}
			if (w.Length < 2 || !new[] { "click", "type", "pick", "rows", "wait" }.Contains(verb))
			{
				Print("ERROR: unknown command: " + line.Trim());
				return;
			}
			NSObject o = Windows.AsEnumerable().Reverse().SelectMany(s => s.Named).FirstOrDefault(p => p.Key == w[1]).Value;
			string arg = w.Length > 2 ? w[2] : "";
			if (o == null)
			{
				Print("ERROR: no control named " + w[1]);
			}
			else if (verb == "wait")
			{
				Wait(w[1], o, arg);
			}
			else if (!(o is NSView v) || !Shown(v))
			{
				Print("ERROR: " + w[1] + " is hidden");
			}
			else if (o is NSControl c && !c.Enabled)
			{
				Print("ERROR: " + w[1] + " is disabled");
			}
			else
			{
				Guard(() => Act(verb, w[1], o, arg));
			}
		}

		static void Act(string verb, string name, NSObject o, string arg)
		{
			// A table's row is clicked at its checkbox.
			if (verb == "click" && o is NSTableView table && arg.Length > 0)
			{
				o = RowViews(table, int.Parse(arg)).Select(Checkbox).FirstOrDefault(b => b != null);
				if (o == null)
				{
					Print("ERROR: row " + arg + " of " + name + " has no checkbox");
					return;
				}
			}
			if (verb == "click" && o is NSButton button)
			{
				if (button.IsSwitch)
				{
					button.State = button.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
				}
				button.Activate();
				if (button == Windows[0].Window.StandardWindowButton(NSWindowButton.CloseButton))
				{
					Quit();
				}
			}
			else if (verb == "type" && o is NSTextField field)
			{
				if (!field.Editable)
				{
					Print("ERROR: " + name + " is not editable");
					return;
				}
				field.StringValue = arg;
			}
			else if (verb == "pick" && o is NSPopUpButton popup)
			{
				if (!popup.ItemTitles().Contains(arg))
				{
					Print("ERROR: " + name + " has no item \"" + arg + "\"");
					return;
				}
				popup.SelectItem(arg);
				popup.Activate();
			}
			else if (verb == "rows" && o is NSTableView rows)
			{
				var chosen = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
				nint n = rows.RowCount;
				if (chosen.Any(r => r < 0 || r >= n))
				{
					Print("ERROR: " + name + " has " + n + " rows");
					return;
				}
				rows.SelectedRows = new NSIndexSet(chosen.Where(r => rows.Delegate == null || rows.Delegate.ShouldSelectRow(rows, r)).Select(r => (nuint)r));
			}
			else
			{
				Print("ERROR: cannot " + verb + " " + name);
			}
		}

		// Runs posted work until the control's text is the one asked for, ten minutes at most.
		static void Wait(string name, NSObject o, string text)
		{
			DateTime end = DateTime.UtcNow.AddMinutes(10);
			while (Text(o) != text)
			{
				Action work = null;
				lock (gate)
				{
					if (posted.Count == 0)
					{
						Monitor.Wait(gate, 200);
					}
					if (posted.Count > 0)
					{
						work = posted.Dequeue();
					}
				}
				if (work != null)
				{
					Guard(work);
				}
				else if (DateTime.UtcNow > end)
				{
					Print("WAIT TIMEOUT: " + name + " is \"" + OneLine(Text(o)) + "\", not \"" + text + "\", after 10 minutes");
					return;
				}
			}
		}

		static string Text(NSObject o)
		{
			switch (o)
			{
				case NSTabView t:
					return t.Selected?.Identifier ?? "";
				case NSPopUpButton p:
					return p.SelectedItem?.Title ?? "";
				case NSButton b:
					return b.Title;
				case NSControl c:
					return c.StringValue ?? "";
				case NSBox x:
					return x.Title;
				case NSProgressIndicator p:
					return p.DoubleValue.ToString(CultureInfo.InvariantCulture);
			}
			return "";
		}

		static bool Shown(NSView v)
		{
			while (v != null)
			{
				if (v.Hidden)
				{
					return false;
				}
				if (v.Superview == null && v.TabItem != null)
				{
					if (v.TabItem.TabView.Selected != v.TabItem)
					{
						return false;
					}
					v = v.TabItem.TabView;
				}
				else
				{
					v = v.Superview;
				}
			}
			return true;
		}

		// The views of one row through the table's delegate: one a column (an outline view's first).
		static IEnumerable<NSView> RowViews(NSTableView t, int row)
		{
			if (t is NSOutlineView ov)
			{
				var tree = ov.Rows();
				if (row < 0 || row >= tree.Count)
				{
					throw new ArgumentOutOfRangeException(nameof(row), "the outline view has " + tree.Count + " rows");
				}
				NSObject item = tree[row].Item;
				yield return ov.Delegate?.GetView(ov, ov.Columns.FirstOrDefault(), item);
				yield break;
			}
			if (row < 0 || row >= t.RowCount)
			{
				throw new ArgumentOutOfRangeException(nameof(row), "the table has " + t.RowCount + " rows");
			}
			foreach (NSTableColumn c in t.Columns)
			{
				yield return t.Delegate?.GetViewForItem(t, c, row);
			}
		}

		static NSButton Checkbox(NSView v)
		{
			return v as NSButton ?? v?.Subviews.Select(Checkbox).FirstOrDefault(b => b != null);
		}

		static string CellText(NSView v)
		{
			return OneLine(v is NSTableCellView cv ? cv.TextField?.StringValue : (v as NSControl)?.StringValue);
		}

		static string State(NSCellStateValue s)
		{
			return s == NSCellStateValue.On ? "on" : s == NSCellStateValue.Mixed ? "mixed" : "off";
		}

		static void Show()
		{
			Scene s = Windows[Windows.Count - 1];
			Print("show: " + (Windows.Count == 1 ? "window" : "sheet " + s.Controller.GetType().Name) + " \"" + OneLine(s.Window.Title) + "\"");
			NSTabView tabs = s.Named.Select(p => p.Value).OfType<NSTabView>().FirstOrDefault();
			if (tabs != null)
			{
				Print("tab: " + Text(tabs));
			}
			foreach (var p in s.Named.Where(p => p.Value is NSView v && !(v is NSTabView) && Shown(v)))
			{
				string quoted = " \"" + OneLine(Text(p.Value)) + "\"";
				string en = p.Value is NSControl c && !c.Enabled ? " disabled" : " enabled";
				switch (p.Value)
				{
					case NSPopUpButton pop:
						Print(p.Key + ": popup" + quoted + en + " items: " + string.Join("|", pop.ItemTitles().Select((t, i) => (i == pop.IndexOfSelectedItem ? "*" : "") + t)));
						break;
					case NSButton b:
						Print(p.Key + ": " + (b.IsSwitch ? "checkbox" + quoted + " " + State(b.State) : "button" + quoted) + en);
						break;
					case NSOutlineView ov:
						var tree = ov.Rows();
						Print(p.Key + ": outline rows=" + tree.Count + en);
						for (int i = 0; i < tree.Count; i++)
						{
							NSView v = RowViews(ov, i).First();
							NSButton box = Checkbox(v);
							Print(p.Key + "[" + i + "]: depth=" + tree[i].Depth + " " + (box == null ? "-" : State(box.State)) + " \"" + CellText(v) + "\"");
						}
						break;
					case NSTableView t:
						nint n = t.RowCount;
						Print(p.Key + ": table rows=" + n + " selected=" + string.Join(",", t.SelectedRows) + en);
						for (int i = 0; i < n; i++)
						{
							Print(p.Key + "[" + i + "]: " + string.Join(" | ", RowViews(t, i).Select(v => "\"" + CellText(v) + "\"")));
						}
						break;
					case NSTextField:
						Print(p.Key + ": field" + quoted + en);
						break;
					case NSProgressIndicator pi:
						Print(p.Key + ": progress " + Text(pi) + (pi.Animating ? " running" : " stopped"));
						break;
					case NSBox:
						Print(p.Key + ": box" + quoted);
						break;
				}
			}
			Print("show: end");
		}

		sealed class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				MainLoop.Post(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				Invoke(() => d(state));
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}
	}
}
