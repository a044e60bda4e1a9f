using System;
using System.CodeDom.Compiler;

namespace SeltaNia.SiLADocu
{
    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    public enum AllowedType
    {
        Long,
        Int,
        Short,
        Byte,
        unsignedLong,
        unsignedInt,
        unsignedShort,
        unsignedByte,
        Float,
        Double,
        Boolean,
        String,
        dateTime,
        Duration
    }
}
