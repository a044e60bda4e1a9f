using System.IO;

namespace SeltaNia.Properties
{
	/// <summary>
	/// The library's resources, embedded in SeltaNia.dll.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// ResponseType_1.2.xsd: the schema ResponseData validates against.
		/// </summary>
		internal static string ResponseType_1_2 => Read("SeltaNia.Properties.ResponseType_1.2.xsd");

		static string Read(string name)
		{
			using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
