using System;
using System.IO;
using System.Xml.Serialization;

namespace Utilities.Internal.Shared
{
	/// <summary>
	/// Reads and writes an object as XML in a file.
	/// </summary>
	public static class SimpleXmlSerializer
	{
		public static object Load(string file, Type type)
		{
			using (var stream = File.OpenRead(file))
			{
				return new XmlSerializer(type).Deserialize(stream);
			}
		}

		public static void Save(object obj, string file)
		{
			using (var stream = File.Create(file))
			{
				new XmlSerializer(obj.GetType()).Serialize(stream, obj);
			}
		}
	}
}
