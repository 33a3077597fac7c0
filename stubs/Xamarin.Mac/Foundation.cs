// Stand-in for Xamarin.Mac's Foundation namespace: NSObject with its posting of work to the main
// thread (handed to the stand-in's main loop), NSString, NSIndexSet, NSUrl and the binding
// attributes (the storyboard loader finds classes by Register and actions by Export).
using System;
using System.Collections;
using System.Collections.Generic;
using AppKit;

namespace Foundation
{
	public class NSObject
	{
		public void BeginInvokeOnMainThread(Action action)
		{
			MainLoop.Post(action);
		}

		// Nothing native is held.
		public void Dispose()
		{
		}
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString() : this("")
		{
		}

		public NSString(string str)
		{
			value = str ?? "";
		}

		public static explicit operator NSString(string str)
		{
			return str == null ? null : new NSString(str);
		}

		public override string ToString()
		{
			return value;
		}
	}

	// A sorted set of row indexes (a table's selection).
	public class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		readonly SortedSet<nuint> set;

		internal NSIndexSet(IEnumerable<nuint> indexes)
		{
			set = new SortedSet<nuint>(indexes);
		}

		public nuint Count
		{
			get { return (nuint)set.Count; }
		}

		public IEnumerator<nuint> GetEnumerator()
		{
			return set.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class NSUrl : NSObject
	{
		internal NSUrl(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class OutletAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string selector)
		{
			Selector = selector;
		}

		public string Selector { get; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ActionAttribute : ExportAttribute
	{
		public ActionAttribute(string selector) : base(selector)
		{
		}
	}
}
