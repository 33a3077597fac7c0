// Stand-in for Xamarin.Mac's application start and view controllers. NSApplication.Main loads
// Main.storyboard (Interface Builder XML) from the working directory, makes the initial view
// controller of its custom class, sets its outlets, joins controls to their action methods and
// segues, calls ViewDidLoad and runs the stand-in's main loop (MainLoop.cs). A segue makes the
// destination controller from its scene and shows it as a sheet until it is dismissed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	// The program's delegate overrides nothing, so none is made.
	public class NSApplicationDelegate : NSObject
	{
	}

	public class NSApplication : NSObject
	{
		public static void Init()
		{
		}

		public static void Main(string[] args)
		{
			MainLoop.Start();
			var sb = new Storyboard(XDocument.Load("Main.storyboard"));
			Scene main = sb.Instantiate((string)sb.Doc.Root.Attribute("initialViewController"));
			main.Named.Add(new KeyValuePair<string, NSObject>("CloseButton", main.Window.StandardWindowButton(NSWindowButton.CloseButton)));
			MainLoop.Windows.Add(main);
			MainLoop.Guard(() => main.Controller.ViewDidLoad());
			MainLoop.Run();
		}
	}

	public class NSStoryboardSegue : NSObject
	{
		internal NSStoryboardSegue(string identifier, NSObject destinationController)
		{
			Identifier = identifier;
			DestinationController = destinationController;
		}

		public string Identifier { get; }
		public NSObject DestinationController { get; }
	}

	public class NSViewController : NSObject
	{
		/// <summary>
		/// The handle is ignored and no native object exists behind the controller, whereas in
		/// Xamarin.Mac this constructor wraps the native view controller of that handle; the
		/// storyboard loader here passes IntPtr.Zero.
		/// </summary>
		public NSViewController(IntPtr handle)
		{
		}

		public NSView View { get; internal set; }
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
		internal void PerformSegue(string identifier, NSObject sender)
		{
			// An identifier that no segue of this scene registered throws KeyNotFoundException
			// from the dictionary, whereas AppKit raises its own exception for a controller that
			// has no segue of that identifier.
			Scene sheet = Scene.Board.Instantiate(Scene.Segues[identifier]);
			PrepareForSegue(new NSStoryboardSegue(identifier, sheet.Controller), sender);
			sheet.Controller.PresentingViewController = this;
			MainLoop.Windows.Add(sheet);
			MainLoop.Print("SHEET: " + sheet.Controller.GetType().Name + " shown");
			sheet.Controller.ViewDidLoad();
		}

		public void DismissViewController(NSViewController viewController)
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
	}

	// Interface Builder storyboard XML, read in its plain form: scenes of view controllers whose
	// views hold the controls, outlets and actions as <connections>, segues by identifier.
	internal class Storyboard
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		public readonly XDocument Doc;

		public Storyboard(XDocument doc)
		{
			Doc = doc;
		}

		public Scene Instantiate(string id)
		{
			XElement e = Doc.Descendants().First(x => (string)x.Attribute("id") == id);
			var scene = new Scene { Board = this };
			scene.Window.Title = (string)e.Attribute("title") ?? "";
			// The controller of the custom class: the program's class of that [Register] name.
			string className = (string)e.Attribute("customClass");
			Type t = Assembly.GetEntryAssembly().GetTypes().First(x => x.GetCustomAttribute<RegisterAttribute>()?.Name == className);
			var vc = (NSViewController)t.GetConstructor(new[] { typeof(IntPtr) }).Invoke(new object[] { IntPtr.Zero });
			vc.Scene = scene;
			scene.Controller = vc;
			var byId = new Dictionary<string, NSObject> { [id] = vc };
			var made = new List<KeyValuePair<XElement, NSObject>>();
			vc.View = (NSView)Build(e.Element("view"), null, byId, made);
			vc.View.Window = scene.Window;
			var outlets = new Dictionary<NSObject, string>();
			foreach (XElement owner in e.DescendantsAndSelf().Where(x => x.Element("connections") != null))
			{
				NSObject source = byId[(string)owner.Attribute("id")];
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
			var control = source as NSControl;
			switch (c.Name.LocalName)
			{
				case "outlet":
					string prop = (string)c.Attribute("property");
					NSObject target = byId[(string)c.Attribute("destination")];
					outlets[target] = prop;
					source.GetType().GetProperty(prop, Members).SetValue(source, target);
					break;
				case "action":
					string selector = (string)c.Attribute("selector");
					object owner = byId[(string)c.Attribute("target")];
					MethodInfo m = owner.GetType().GetMethods(Members).First(x => x.GetCustomAttribute<ExportAttribute>()?.Selector == selector);
					control.Activated += (s, a) => m.Invoke(owner, new object[] { control });
					break;
				case "segue":
					string ident = (string)c.Attribute("identifier");
					scene.Segues[ident] = (string)c.Attribute("destination");
					control.Activated += (s, a) => scene.Controller.PerformSegue(ident, control);
					break;
			}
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
			// An element of any other kind makes no object here, and its inner elements are still
			// built into the same parent, whereas a storyboard loaded by AppKit makes every object
			// it describes.
			switch (e.Name.LocalName)
			{
				case "view":
					o = new NSView();
					break;
				case "box":
					o = new NSBox { Title = Title(e) };
					break;
				case "button":
					o = new NSButton { Title = Title(cell), IsSwitch = (string)cell.Attribute("type") == "check" };
					break;
				case "popUpButton":
					var popup = new NSPopUpButton();
					foreach (XElement item in e.Descendants("menuItem"))
					{
						popup.AddItem(Title(item));
					}
					if (cell != null)
					{
						Add(byId, made, cell, new NSPopUpButtonCell());
					}
					o = popup;
					break;
				case "comboBox":
					o = new NSComboBox();
					break;
				case "textField":
				case "secureTextField":
					NSTextField field = e.Name.LocalName == "textField" ? new NSTextField() : new NSSecureTextField();
					field.StringValue = Title(cell);
					field.Editable = Yes(cell, "editable");
					o = field;
					break;
				case "progressIndicator":
					o = new NSProgressIndicator();
					break;
				case "tabView":
					var tabs = new NSTabView();
					foreach (XElement item in e.Descendants("tabViewItem"))
					{
						var ti = new NSTabViewItem { Identifier = (string)item.Attribute("identifier") };
						tabs.Add(ti);
						Add(byId, made, item, ti);
						((NSView)Build(item.Element("view"), null, byId, made)).TabItem = ti;
					}
					inner = Enumerable.Empty<XElement>();
					o = tabs;
					break;
				case "tableView":
				case "outlineView":
					NSTableView table = e.Name.LocalName == "tableView" ? new NSTableView() : new NSOutlineView();
					foreach (XElement col in e.Descendants("tableColumn"))
					{
						var column = new NSTableColumn { Title = Title(col) };
						table.Columns.Add(column);
						Add(byId, made, col, column);
					}
					inner = Enumerable.Empty<XElement>();
					o = table;
					break;
			}
			NSView next = parent;
			if (o is NSView view)
			{
				view.Hidden = Yes(e, "hidden");
				if (o is NSControl control)
				{
					control.Enabled = (string)cell?.Attribute("enabled") != "NO";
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
