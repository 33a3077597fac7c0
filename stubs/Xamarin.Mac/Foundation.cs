// Stand-in for Xamarin.Mac's Foundation namespace: NSObject with its main-thread dispatch (handed to
// the stand-in's main loop), NSString, NSIndexSet, NSUrl, NSNotification and the binding attributes
// that the storyboard loader reads.
using System;
using System.Collections;
using System.Collections.Generic;
using AppKit;

namespace Foundation
{
	public class NSObject : IDisposable
	{
		public NSObject()
		{
		}

		public NSObject(IntPtr handle)
		{
		}

		public void BeginInvokeOnMainThread(Action action)
		{
			MainLoop.Post(action);
		}

		public void InvokeOnMainThread(Action action)
		{
			MainLoop.Invoke(action);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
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

		public static implicit operator string(NSString str)
		{
			return str?.value;
		}

		public override string ToString()
		{
			return value;
		}
	}

	// A sorted set of row indexes (a table's selection).
	public class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		readonly SortedSet<nuint> set = new SortedSet<nuint>();

		public NSIndexSet()
		{
		}

		internal NSIndexSet(IEnumerable<nuint> indexes)
		{
			set.UnionWith(indexes);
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
		public NSUrl(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	public class NSNotification : NSObject
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute()
		{
		}

		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class OutletAttribute : Attribute
	{
		public OutletAttribute()
		{
		}

		public OutletAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute()
		{
		}

		public ExportAttribute(string selector)
		{
			Selector = selector;
		}

		public string Selector { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ActionAttribute : ExportAttribute
	{
		public ActionAttribute()
		{
		}

		public ActionAttribute(string selector) : base(selector)
		{
		}
	}
}
