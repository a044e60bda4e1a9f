namespace SeltaNia.Response
{
	using System.Xml.Serialization;

	/// <summary>
	/// Element name of a Parameter's or Value's value (its XmlChoiceIdentifier).
	/// </summary>
	[XmlType(IncludeInSchema = false)]
	public enum ParameterType
	{
		Boolean,
		DateTime,
		Float32,
		Float64,
		Byte,
		Short,
		Duration,
		unsignedByte,
		unsignedShort,
		unsignedInt,
		unsignedLong,
		Int32,
		Int64,
		String,
	}

	/// <summary>
	/// Which element a ResponseData holds (its XmlChoiceIdentifier).
	/// </summary>
	[XmlType(IncludeInSchema = false)]
	public enum ResponseDataType
	{
		AnyData,
		ParameterSet,
		Parameter,
	}
}
