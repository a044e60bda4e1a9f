using System;
using System.Xml.Serialization;

namespace Utilities
{
	/// <summary>
	/// XmlSerializer checks.
	/// </summary>
	public static class Serializer
	{
		/// <summary>
		/// Builds the XmlSerializer of the type (the pre-generated one where it exists), so a type
		/// whose XML mapping cannot be loaded fails here and not at its first message.
		/// </summary>
		public static void AssertCanLoadXmlSerializers(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			try
			{
				new XmlSerializer(type);
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Cannot load the XmlSerializer of " + type.FullName + ": " + e.Message, e);
			}
		}
	}
}
