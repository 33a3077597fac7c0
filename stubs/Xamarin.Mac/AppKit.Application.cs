// Stand-in for Xamarin.Mac's application start and view controllers. NSApplication.Main loads
// Main.storyboard (Interface Builder XML) from the working directory, makes the initial view
// controller of its custom class, sets its outlets, joins controls to their action methods and
// segues, calls ViewDidLoad and runs the stand-in's main loop (MainLoop.cs). A segue makes the
// destination controller from its scene and shows it as a sheet until it is dismissed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching(NSNotification notification)
		{
		}

		public virtual void WillTerminate(NSNotification notification)
		{
		}
	}

	public class NSApplication : NSResponder
	{
		public static NSApplication SharedApplication { get; } = new NSApplication();

		public NSApplicationDelegate Delegate { get; set; }

		public static void Init()
		{
		}

		public static void Main(string[] args)
		{
			MainLoop.Start();
			var sb = new Storyboard(XDocument.Load("Main.storyboard"));
			string delegateClass = sb.Doc.Descendants("customObject").Select(e => (string)e.Attribute("customClass")).FirstOrDefault(c => c != null && c != "NSApplication");
			if (delegateClass != null)
			{
				SharedApplication.Delegate = (NSApplicationDelegate)Storyboard.Create(delegateClass);
			}
			Scene main = sb.Instantiate((string)sb.Doc.Root.Attribute("initialViewController"));
			MainLoop.Windows.Add(main);
			MainLoop.Guard(() => main.Controller.ViewDidLoad());
			MainLoop.Guard(() => SharedApplication.Delegate?.DidFinishLaunching(new NSNotification()));
			MainLoop.Run();
		}
	}

	public class NSStoryboardSegue : NSObject
	{
		public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
		{
			Identifier = identifier;
			SourceController = sourceController;
			DestinationController = destinationController;
		}

		public string Identifier { get; }
		public NSObject SourceController { get; }
		public NSObject DestinationController { get; }
	}

	public class NSViewController : NSResponder
	{
		public NSViewController()
		{
		}

		public NSViewController(IntPtr handle) : base(handle)
		{
		}

		public NSView View { get; set; } = new NSView();
		public NSViewController PresentingViewController { get; internal set; }
		internal Scene Scene { get; set; }

		public virtual void ViewDidLoad()
		{
		}

		public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
		{
		}

		// The destination is made from its scene, prepared by this controller, then loaded and
		// shown as a sheet.
		public virtual void PerformSegue(string identifier, NSObject sender)
		{
			string dest;
			if (Scene == null || !Scene.Segues.TryGetValue(identifier, out dest))
			{
				throw new InvalidOperationException("No segue with identifier " + identifier);
			}
			Scene sheet = Scene.Board.Instantiate(dest);
			PrepareForSegue(new NSStoryboardSegue(identifier, this, sheet.Controller), sender);
			sheet.Controller.PresentingViewController = this;
			MainLoop.Windows.Add(sheet);
			MainLoop.Print("SHEET: " + sheet.Controller.GetType().Name + " shown");
			sheet.Controller.ViewDidLoad();
		}

		public virtual void DismissViewController(NSViewController viewController)
		{
			if (MainLoop.Windows.RemoveAll(s => s.Controller == viewController) > 0)
			{
				MainLoop.Print("SHEET: " + viewController.GetType().Name + " closed");
			}
		}
	}

	// One scene made from the storyboard: its controller, window and named controls.
	internal class Scene
	{
		public Storyboard Board;
		public NSViewController Controller;
		public NSWindow Window = new NSWindow();
		public readonly List<KeyValuePair<string, NSObject>> Named = new List<KeyValuePair<string, NSObject>>();
		public readonly Dictionary<string, string> Segues = new Dictionary<string, string>();

		public NSObject Find(string name)
		{
			if (name == "CloseButton")
			{
				return Window.StandardWindowButton(NSWindowButton.CloseButton);
			}
			return Named.FirstOrDefault(p => p.Key == name).Value;
		}
	}

	// Interface Builder storyboard XML, read in its plain form: scenes of view controllers whose
	// views hold the controls, outlets and actions as <connections>, segues by identifier.
	internal class Storyboard
	{
		public readonly XDocument Doc;

		public Storyboard(XDocument doc)
		{
			Doc = doc;
		}

		// The controller of a custom class: found by its [Register] name or its class name.
		public static object Create(string className)
		{
			var types = new[] { Assembly.GetEntryAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null).SelectMany(a => a.GetTypes());
			Type t = types.FirstOrDefault(x => x.GetCustomAttribute<RegisterAttribute>()?.Name == className) ?? types.First(x => x.Name == className);
			ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
			return c != null ? c.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(t, true);
		}

		public Scene Instantiate(string id)
		{
			XElement e = Doc.Descendants().First(x => (string)x.Attribute("id") == id);
			var scene = new Scene { Board = this };
			if (e.Name.LocalName == "windowController")
			{
				scene.Window.Title = (string)e.Element("window")?.Attribute("title") ?? "";
				string content = (string)e.Descendants("segue").First(s => (string)s.Attribute("kind") == "relationship").Attribute("destination");
				e = Doc.Descendants().First(x => (string)x.Attribute("id") == content);
			}
			else
			{
				scene.Window.Title = (string)e.Attribute("title") ?? (string)e.Attribute("customClass") ?? "";
			}
			var vc = (NSViewController)Create((string)e.Attribute("customClass"));
			vc.Scene = scene;
			scene.Controller = vc;
			var byId = new Dictionary<string, NSObject> { [(string)e.Attribute("id")] = vc };
			var made = new List<KeyValuePair<XElement, NSObject>>();
			XElement root = e.Elements("view").FirstOrDefault();
			if (root != null)
			{
				vc.View = (NSView)Build(root, null, byId, made);
			}
			vc.View.Window = scene.Window;
			var outlets = new Dictionary<NSObject, string>();
			foreach (XElement owner in e.DescendantsAndSelf().Where(x => x.Element("connections") != null))
			{
				NSObject source;
				if (!byId.TryGetValue((string)owner.Attribute("id") ?? "", out source))
				{
					continue;
				}
				foreach (XElement c in owner.Element("connections").Elements())
				{
					Join(scene, source, c, byId, outlets);
				}
			}
			foreach (var m in made)
			{
				string name;
				if (outlets.TryGetValue(m.Value, out name) || (name = (string)m.Key.Attribute("identifier")) != null)
				{
					scene.Named.Add(new KeyValuePair<string, NSObject>(name, m.Value));
				}
			}
			return scene;
		}

		void Join(Scene scene, NSObject source, XElement c, Dictionary<string, NSObject> byId, Dictionary<NSObject, string> outlets)
		{
			string kind = c.Name.LocalName;
			if (kind == "outlet")
			{
				string prop = (string)c.Attribute("property");
				NSObject target = byId[(string)c.Attribute("destination")];
				if (!outlets.ContainsKey(target))
				{
					outlets[target] = prop;
				}
				SetMember(source, prop, target);
			}
			else if (kind == "action" && source is NSControl control)
			{
				string selector = (string)c.Attribute("selector");
				object target = byId[(string)c.Attribute("target")];
				MethodInfo m = Methods(target.GetType()).FirstOrDefault(x => x.GetCustomAttribute<ExportAttribute>()?.Selector == selector) ??
					Methods(target.GetType()).First(x => x.Name + ":" == selector);
				control.Activated += (s, a) => m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { control } : null);
			}
			else if (kind == "segue" && (string)c.Attribute("kind") != "relationship")
			{
				string ident = (string)c.Attribute("identifier") ?? (string)c.Attribute("id");
				scene.Segues[ident] = (string)c.Attribute("destination");
				if (source is NSControl button)
				{
					button.Activated += (s, a) => scene.Controller.PerformSegue(ident, button);
				}
			}
		}

		static IEnumerable<MethodInfo> Methods(Type t)
		{
			for (; t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					yield return m;
				}
			}
		}

		static void SetMember(object o, string name, object value)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(name, all);
				if (p != null && p.CanWrite)
				{
					p.SetValue(o, value);
					return;
				}
				FieldInfo f = t.GetField(name, all);
				if (f != null)
				{
					f.SetValue(o, value);
					return;
				}
			}
			MainLoop.Print("ERROR: storyboard outlet " + name + " has no property on " + o.GetType().Name);
		}

		static bool Yes(XElement e, string attr)
		{
			return (string)e?.Attribute(attr) == "YES";
		}

		static string Title(XElement e)
		{
			return (string)e?.Attribute("title") ?? "";
		}

		// Makes the object of one element (and of the elements inside it) and puts views into parent.
		static NSObject Build(XElement e, NSView parent, Dictionary<string, NSObject> byId, List<KeyValuePair<XElement, NSObject>> made)
		{
			NSObject o = null;
			XElement cell = e.Elements().FirstOrDefault(x => (string)x.Attribute("key") == "cell");
			IEnumerable<XElement> inner = e.Elements();
			switch (e.Name.LocalName)
			{
				case "view":
				case "customView":
				case "box":
					o = e.Name.LocalName == "box" ? new NSBox { Title = Title(e) } : new NSView();
					break;
				case "button":
					o = new NSButton { Title = Title(cell), IsSwitch = (string)cell?.Attribute("type") == "check",
						State = (string)cell?.Attribute("state") == "on" ? NSCellStateValue.On : (string)cell?.Attribute("state") == "mixed" ? NSCellStateValue.Mixed : NSCellStateValue.Off };
					break;
				case "popUpButton":
					var popup = new NSPopUpButton();
					foreach (XElement item in cell.Descendants("menuItem"))
					{
						popup.AddItem(Title(item));
					}
					string sel = (string)cell.Attribute("selectedItem");
					popup.SelectItem(cell.Descendants("menuItem").ToList().FindIndex(m => (string)m.Attribute("id") == sel || (string)m.Attribute("state") == "on"));
					if (popup.SelectedItem == null)
					{
						popup.SelectItem(0);
					}
					Add(byId, made, cell, new NSPopUpButtonCell());
					o = popup;
					break;
				case "textField":
				case "secureTextField":
				case "comboBox":
					NSTextField field = e.Name.LocalName == "textField" ? new NSTextField() : e.Name.LocalName == "comboBox" ? new NSComboBox() : new NSSecureTextField();
					field.StringValue = Title(cell);
					field.Editable = Yes(cell, "editable") || e.Name.LocalName != "textField";
					o = field;
					break;
				case "progressIndicator":
					o = new NSProgressIndicator { DoubleValue = double.Parse((string)e.Attribute("doubleValue") ?? "0", CultureInfo.InvariantCulture) };
					break;
				case "tabView":
					var tabs = new NSTabView();
					foreach (XElement item in e.Descendants("tabViewItem"))
					{
						var ti = new NSTabViewItem { Identifier = (string)item.Attribute("identifier") };
						tabs.Add(ti);
						Add(byId, made, item, ti);
						XElement page = item.Element("view");
						if (page != null)
						{
							ti.View = (NSView)Build(page, null, byId, made);
							ti.View.TabItem = ti;
						}
					}
					inner = Enumerable.Empty<XElement>();
					o = tabs;
					break;
				case "tableView":
				case "outlineView":
					NSTableView table = e.Name.LocalName == "tableView" ? new NSTableView() : new NSOutlineView();
					foreach (XElement col in e.Descendants("tableColumn"))
					{
						var tc = new NSTableColumn { Identifier = (string)col.Attribute("identifier"), Title = Title(col.Element("tableHeaderCell")) };
						table.Columns.Add(tc);
						Add(byId, made, col, tc);
					}
					inner = Enumerable.Empty<XElement>();
					o = table;
					break;
			}
			NSView next = parent;
			if (o is NSView view)
			{
				view.Hidden = Yes(e, "hidden");
				view.Identifier = (string)e.Attribute("identifier");
				if (o is NSControl control)
				{
					control.Enabled = !((string)e.Attribute("enabled") == "NO" || (string)cell?.Attribute("enabled") == "NO");
				}
				parent?.AddSubview(view);
				Add(byId, made, e, o);
				next = view;
			}
			foreach (XElement x in inner)
			{
				if (x != cell)
				{
					Build(x, next, byId, made);
				}
			}
			return o;
		}

		static void Add(Dictionary<string, NSObject> byId, List<KeyValuePair<XElement, NSObject>> made, XElement e, NSObject o)
		{
			string id = (string)e.Attribute("id");
			if (id != null)
			{
				byId[id] = o;
			}
			made.Add(new KeyValuePair<XElement, NSObject>(e, o));
		}
	}
}
