// Stands in for MonoMac.Foundation (macOS Foundation bindings): NSObject with key-value storage, main-thread
// dispatch through the stand-in run loop, and the [Register]/[Export]/[Outlet] attributes.
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using MonoMac.AppKit;

[assembly: InternalsVisibleTo ("X3Launcher.Tests")]

namespace MonoMac.Foundation
{
	public delegate void NSAction ();

	public class NSObject : IDisposable
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		public NSObject ()
		{
		}

		public NSObject (IntPtr handle)
		{
			Handle = handle;
		}

		public NSObject (NSCoder coder)
		{
		}

		public IntPtr Handle { get; private set; }

		public virtual void AwakeFromNib ()
		{
		}

		public virtual void SetValueForKey (NSObject value, NSString key)
		{
			// Each value is only kept in a dictionary keyed by the key's string. A key that was
			// never set gives null here. Cocoa's default key-value coding instead throws
			// NSUndefinedKeyException for a key the object does not define.
			values [key.ToString ()] = value;
		}

		public virtual NSObject ValueForKey (NSString key)
		{
			object value;
			return values.TryGetValue (key.ToString (), out value) ? (NSObject)value : null;
		}

		public void InvokeOnMainThread (NSAction action)
		{
			NSApplication.RunLoop.Invoke (() => action ());
		}

		public void BeginInvokeOnMainThread (NSAction action)
		{
			NSApplication.RunLoop.Post (() => action ());
		}

		public void Dispose ()
		{
			Dispose (true);
		}

		/// <summary>
		/// The body is empty here; the MonoMac class releases the native Objective-C object it
		/// wraps when it is disposed.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
		}
	}

	public class NSCoder : NSObject
	{
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string value)
		{
			if (value == null)
				throw new ArgumentNullException ("value");
			this.value = value;
		}

		public override string ToString ()
		{
			return value;
		}
	}

	public class NSDictionary : NSObject
	{
	}

	public class NSAutoreleasePool : NSObject
	{
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute ()
		{
		}

		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute ()
		{
		}

		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public string Selector { get; set; }
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class OutletAttribute : Attribute
	{
	}
}
