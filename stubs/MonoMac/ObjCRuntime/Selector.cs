// Stands in for MonoMac.ObjCRuntime (Objective-C runtime bindings): a selector is its name.
namespace MonoMac.ObjCRuntime
{
	public class Selector
	{
		public Selector (string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
